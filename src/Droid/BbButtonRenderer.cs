/*
 * Registers a custom Android renderer for BBButton whose element-change handling only defers to
 * the standard button renderer.
 */
using FenriZa.Controls;
using FenriZa.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

[assembly: ExportRenderer(typeof(BBButton), typeof(BBButtonRenderer))]

namespace FenriZa.Droid
{
	public class BBButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);
		}
    }
}
