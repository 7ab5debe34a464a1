/*
 * Wraps the toolkit's XCT.Init call in an instance method that callers can invoke.
 */
#pragma warning disable CS0105
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
#pragma warning restore CS0105

namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			XCT.Init();
		}
	}
}
