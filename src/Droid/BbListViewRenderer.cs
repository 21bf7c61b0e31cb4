/*
 * Registers a custom Android renderer for BBListView that only defers to the standard list view
 * renderer.
 */
using FenriZa.Controls;
using FenriZa.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

[assembly: ExportRenderer(typeof(BBListView), typeof(BBListViewRenderer))]
namespace FenriZa.Droid
{
	public class BBListViewRenderer : ListViewRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);
		}
    }
}
