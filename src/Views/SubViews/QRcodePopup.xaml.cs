/*
 * Shows a popup with a QR code for UserControl.QRGuid, which a platform service returns as an
 * Android bitmap that is PNG-encoded into a stream for the image control. Both the back button and
 * a button close the popup.
 */
using Android.Graphics;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SparkApp.Modules;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRcodePopup : PopupPage
    {
        public QRcodePopup()
        {
            InitializeComponent();
            // Because GenerateQRCode is async void, the constructor returns before the image is
            // ready, and InitializeComponent must run first so that qrCodeImage exists.
            GenerateQRCode();
        }




        protected override bool OnBackButtonPressed()
        {
            PopupNavigation.Instance.PopAsync();

            // Returning true marks the back press as handled, so PopAsync does the closing.
            return true;
        }
        private async void GenerateQRCode()
        {
            try
            {




                Bitmap imagecode =
                  await DependencyService.Get<IQRScanningInterface>()
                        .CreateAsync(UserControl.QRGuid);
                // A null bitmap leaves the image empty without a message.
                if (imagecode != null)
                {
                    var byteBuffer = Java.Nio.ByteBuffer.Allocate(imagecode.ByteCount);
                    imagecode.CopyPixelsToBuffer(byteBuffer);
                    var imgsrc = ImageSource.FromStream(() =>
                    {
                        var ms = new MemoryStream();
                        imagecode.Compress(Bitmap.CompressFormat.Png, 100, ms);
                        // Compress leaves the stream position at its end, so rewinding lets the
                        // reader get the whole PNG.
                        ms.Seek(0, SeekOrigin.Begin);
                        return ms;
                    });


                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        qrCodeImage.Source = imgsrc;
                    });


                }


            }
            catch (Exception e)
            {
                // Catching here stops exceptions from escaping the async void method, where no
                // caller could await them.
                ToastMessage.Show("Error occured: " + e.Message);
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }
    }
}
