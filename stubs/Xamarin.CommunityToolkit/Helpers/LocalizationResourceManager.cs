// Stands in for Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        ResourceManager resourceManager;
        CultureInfo currentCulture;

        LocalizationResourceManager()
        {
        }

        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;

        // Until a culture is set, the thread's UI culture is used.
        public CultureInfo CurrentCulture
        {
            get => currentCulture ?? CultureInfo.CurrentUICulture;
            set
            {
                currentCulture = value;
                // A null name tells Xamarin.Forms bindings that every property, the indexer included, changed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public string this[string key] => resourceManager.GetString(key, CurrentCulture);

        public void Init(ResourceManager resource)
        {
            resourceManager = resource;
        }
    }
}
