/*
 * Registers a custom Android renderer for BBLabel whose element-change handling only defers to the
 * standard label renderer.
 */
using FenriZa.Controls;
using FenriZa.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Widget;

[assembly: ExportRenderer(typeof(BBLabel), typeof(BBLabelRenderer))]

namespace FenriZa.Droid
{
	public class BBLabelRenderer : LabelRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
		}
	}
}
