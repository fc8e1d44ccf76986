/*
 * Builds one row of a settings list: a white inner frame with a red title and a grey value, inside
 * a grey outer frame. The constructor flags choose both the tap behaviour and the value text. On a
 * tag row, a tap asks for confirmation, posts the tag serial and owner GUID to a delete endpoint
 * and, on success, drops the matching tag from UserControl.NFCTags. Any other row opens a
 * SettingChangePage with the same four values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SparkApp.DataModels;
using SparkApp.Modules;
using Xamarin.Forms;

namespace SparkApp.CustomObjects
{
    public class SettingsItem : Frame
    {
        private Frame innerFrame;
        private StackLayout innerlayout;
        private Label uppertext;

        private Label valuetext;
        

        public SettingsItem(string TopText, string Value, string CustomName, bool isCustomMedia, bool isNFCorQR = false)
        {

            this.HasShadow = false;
            this.BackgroundColor = Color.LightGray;
            this.HeightRequest = 40;
            // Only the bottom has padding, so the LightGray background shows as a half-unit line
            // under the white inner frame.
            this.Padding = new Thickness(0,0,0,0.5);
            this.Margin = new Thickness(0);
            this.CornerRadius = 0;
            
            //If Tag is clicked
            if (isNFCorQR)
            {
                var nfcortagtapGestureRecognizer = new TapGestureRecognizer();
                nfcortagtapGestureRecognizer.Tapped += async (object sender, EventArgs args) =>
                {
                    var result = await App.Current.MainPage.DisplayAlert(TopText, "Do you want to remove " + CustomName, "Yes", "No");
                    

                    if (result)
                    {
                        // On tag rows the Value parameter is sent as the tag serial.
                        var tagid = Value;

                        var tagModel = new NFCInfoModel()
                        {
                            TagSerial = tagid,
                            TagOwnerGuid = UserControl.UserGuid
                        };
                        
                        // Awaited directly in the handler rather than on a worker thread, so
                        // execution resumes in the caller's context and the toasts below run
                        // there.
                        var request = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>((await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/DelTag", JsonConvert.SerializeObject(tagModel), UserControl.UserGuid)).Content);
                        if (request?.Response == "Success")
                        {
						    ToastMessage.Show("Tag successfully removed");
						    NFCInfoModel model = null;
						    // The loop keeps the last tag whose serial matches. Removing it after
						    // the loop avoids changing the list while it is being enumerated.
						    foreach (var tag in UserControl.NFCTags)
						    {
							    if (tag.TagSerial == tagModel.TagSerial)
							    {
								    model = tag;
							    }						
						    }
						    // The local list changes only when a matching tag exists locally. A
						    // server success with no local match leaves the list as it is.
						    if (model != null)
						    {
							    UserControl.NFCTags.Remove(model ?? throw new Exception("Dikke boktor"));

						    }
                        }
                        else
                        {
							ToastMessage.Show("There was a problem removing the tag, please try again");
							// Logs the response's Object, which is null when no response was
							// parsed, under a label naming the action.
							var log = new LogControl(true);
							log.Log(request?.Object, "Delete tag from user");
						}
                    }
                };
                this.GestureRecognizers.Add(nfcortagtapGestureRecognizer);
            }
            else
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (object sender, EventArgs args) =>
                {
                     await ChangeSetting(TopText, Value, CustomName,  isCustomMedia);
                };
                this.GestureRecognizers.Add(tapGestureRecognizer);
            }
	
            innerFrame = new Frame();
            innerFrame.HasShadow = false;
            innerFrame.BackgroundColor = Color.White;
            innerFrame.HeightRequest = 40;
            innerFrame.Padding = new Thickness(15, 0, 0, 0);
            innerFrame.CornerRadius = 0;
	
		
            uppertext = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Red,
                FontSize = 14,
                Text = TopText
            };
            valuetext = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Gray,
                FontSize = 12,
            };
            // A custom media row shows "x Username: v" for CustomName x and Value v only when x is
            // set; otherwise the value line is empty. Other rows fall back to an italic "not
            // provided" when Value is null or empty.
            if (isCustomMedia)
            {
                if (CustomName != "" && CustomName != null)
                {
                    valuetext.Text = CustomName + " Username: " + Value;
                }
                else
                {
                    valuetext.Text = "";
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(Value))
                {
                    valuetext.Text = Value;
                }
                else
                {
                    valuetext.Text = "not provided";
                    valuetext.FontAttributes = FontAttributes.Italic;
                }
            }

            // The negative top margin pulls the value line up against the title so both fit in the
            // 40-high row.
            valuetext.Margin = new Thickness(0,-6,0,0);
            innerlayout = new StackLayout();
            innerlayout.Children.Add(uppertext);
            innerlayout.Children.Add(valuetext);
            innerFrame.Content = innerlayout;
            Content = innerFrame;
        }


        private async Task ChangeSetting(string media, string mediaval, string CustomMediaName, bool isCustomMedia)
        {
            // Passes the four constructor values on unchanged to the page pushed onto this item's
            // Navigation.
            await Navigation.PushAsync(new SettingChangePage(media, mediaval, CustomMediaName, isCustomMedia));
        }
        private void TapCommand(string ItemName, string value)
        {
            
        }
    }
}
