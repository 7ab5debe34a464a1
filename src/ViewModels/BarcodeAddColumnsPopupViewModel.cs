/*
 * Supplies the choices for the add-column popup: three column types, each pairing a fixed code
 * (TEXT, NUMERIC or DATE) with a display name taken from the app resources. The list is built once
 * in the constructor and exposed through ColumnType, and SelectedColumn holds the current pick.
 * Both properties raise change notifications through SetProperty, so bound views update when
 * either is replaced.
 */
using BarcodeScanner.Models;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeAddColumnsPopupViewModel : ViewModelBase
    {
        #region Properties

        ObservableRangeCollection<TypeModel> _columnType = new ObservableRangeCollection<TypeModel>();
        /// <summary>
        /// Starts as an empty TypeModel rather than null, so a binding that reads it before any
        /// pick gets an object.
        /// </summary>
        TypeModel _selectedColumn = new TypeModel();

        public BarcodeAddColumnsPopupViewModel()
        {
            TranslateExtension textTranslateExtension = new TranslateExtension();
            // Each display name is written into a TranslateExtension's Text and read back from it
            // when the TypeModel is built below.
            textTranslateExtension.Text = Resources.AppResources.Text;

            TranslateExtension numericTranslateExtension = new TranslateExtension();
            numericTranslateExtension.Text = Resources.AppResources.Numeric;

            TranslateExtension dateTranslateExtension = new TranslateExtension();
            dateTranslateExtension.Text = Resources.AppResources.Date;

            List<TypeModel> columnTypes = new List<TypeModel>
            {
                    new TypeModel(){Code="TEXT",Name = textTranslateExtension.Text},
                    new TypeModel(){Code="NUMERIC",Name = numericTranslateExtension.Text},
                    new TypeModel(){Code="DATE",Name = dateTranslateExtension.Text},
            };

            _columnType.AddRange(columnTypes, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

        }

        public TypeModel SelectedColumn { get => _selectedColumn; set => SetProperty(ref _selectedColumn, value, "SelectedColumn"); }
        public ObservableRangeCollection<TypeModel> ColumnType { get => _columnType; set => SetProperty(ref _columnType, value, "ColumnType"); }

        #endregion

    }
}
