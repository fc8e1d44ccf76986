/*
 * Shows a popup for a scanned NFC tag, QR code or direct user id, asks the server what that id
 * belongs to, and then lets the user spark, pair a tag or remove a tag. The constructor stores the
 * id and its kind. OnAppearing starts the matching Load method, which posts the id, keeps the
 * server's reply in a model field and sets the texts and the Accept action. Accept, or a Load
 * method itself when another user's NFC tag or direct id is found, runs the chosen request and
 * closes the popup. Each request posts JSON with the user's guid, and the reply's Response string
 * decides which message is shown.
 */
using SparkApp.DataModels;
using SparkApp.Modules;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using RestSharp;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagDiscoveredScreen : PopupPage
    {
        private string scannedID { get; set; }
        private bool NFC { get; set; }

        private EventTypes type { get; set; } = EventTypes.None;

        /// <summary>
        /// Chosen by the constructor. It decides which lookup OnAppearing starts and which branch
        /// SparkUser takes.
        /// </summary>
        private SparkType sparktype { get; set; }
        /// <summary>
        /// Decides what Accept does. Each Load method sets it after its lookup returns. Before that
        /// it holds None, so an early Accept only closes the popup.
        /// </summary>
        private enum EventTypes
        {
            Spark,
            Add,
            Remove,
            None
        }

        public enum SparkType
        {
            NFC,
            QR,
            Direct
        }

        /// <summary>
        /// Each holds the server's reply from its lookup and is sent back as the body of the later
        /// Add, Remove or Spark request, so it must be set before Accept uses it.
        /// </summary>
        private NFCInfoModel nfcInfo { get; set; }
        private QrInfoModel qrInfo { get; set; }
        private DirectSparkInfoModel directModel { get; set; }

        /// <summary>
        /// With this constructor scannedID stays null and sparktype keeps its default, NFC, the
        /// enum's first value. OnAppearing then calls LoadNFCDetails(null), because null is not
        /// equal to the skipped serial.
        /// </summary>
        public TagDiscoveredScreen()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Both fields are set before InitializeComponent and are read later in OnAppearing, which
        /// needs them.
        /// </summary>
        public TagDiscoveredScreen(string ScannedID, SparkType sparktype)
        {
            this.sparktype = sparktype;
            this.scannedID = ScannedID;
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page appears. The Load methods are async void and are not awaited, so
        /// the popup shows its XAML texts until the reply arrives.
        /// </summary>
        protected override void OnAppearing()
        {
            switch (sparktype)
            {
                case SparkType.NFC:
                    // For this exact serial no lookup is made: the texts stay as they are and type
                    // stays None, so Accept only closes the popup.
                    if(scannedID != "01:02:03:04")
                    {
                        LoadNFCDetails(scannedID);
                    }
                    
                    break;
                case SparkType.QR:
                    LoadQrDetails(scannedID);
                    break;
                case SparkType.Direct:
                    LoadDirectDetails(scannedID);
                    break;
                default:
                    break;
            }
            
        }


        /// <summary>
        /// Posts the serial to Spark/CheckTag. There are three outcomes: another user's tag sparks
        /// at once, the user's own tag offers removal, and an unknown tag offers pairing.
        /// </summary>
        private async void LoadNFCDetails(string tagSerial)
        {
            var jsonRequestObject = JsonConvert.SerializeObject(new NFCInfoModel()
            {
                TagSerial = tagSerial
            });

            var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/CheckTag", jsonRequestObject, UserControl.UserGuid);
            
            var responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<NFCInfoModel>>(response.Content);
            // No reply: the server error has been shown, and the popup keeps its texts.
            if (responseObject == null)
            {
                return;
            }
            nfcInfo = responseObject.Object;
            

            // Owner and user are compared as guids. For another user's tag, Accept is called
            // directly, so the spark is sent and the popup closes without a tap.
            if (nfcInfo.TagIsInDatabase)
            {
                if (nfcInfo.TagOwnerGuid != UserControl.UserGuid)
                {
                    lblUsername.Text = nfcInfo.TagOwnerName;
                    lblSubTitle.Text = "Do you want to Spark with this person?";
                    this.type = EventTypes.Spark;
                    BtnAccept_Click(null, null);
                }
                else
                {
                    lblSubTitle.Text = $"Tag: {nfcInfo.TagDescName} is registerd to you, do you want to remove it?";
                    btnAccept.Text = "Remove tag";
                    lblUsername.Text = "";
                    this.type = EventTypes.Remove;
                }
            }
            else
            {
                // Shows the name entry, because BtnAccept_Click reads it before AddNFCTag sends
                // the tag.
                lblSubTitle.Text = "This tag is not registerd to a user, pair with your account?";
                btnAccept.Text = "Pair Tag";
                lblUsername.Text = "";
                lblTagName.IsVisible = true;
                entryTagName.IsVisible = true;
                entryTagName.Placeholder = "e.g.: MyStudentCard";
                this.type = EventTypes.Add;
            }
        }

        /// <summary>
        /// Posts the other user's guid to Spark/CheckDirect. Only a known guid that is not the
        /// user's own sparks, and it does so at once through Accept. The other two cases set None,
        /// so their button only closes the popup.
        /// </summary>
        private async void LoadDirectDetails(string userGuid)
        {
            var jsonRequestObject = JsonConvert.SerializeObject(new DirectSparkInfoModel()
            {
                DirectUserguid = userGuid
            });

            var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/CheckDirect", jsonRequestObject, UserControl.UserGuid);
            var responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<DirectSparkInfoModel>>(response.Content);
            if (responseObject == null)
            {
                return;
            }
            directModel = responseObject.Object;

            if (directModel.GuidIsInDatabase)
            {
                if (directModel.DirectUserguid != UserControl.UserGuid)
                {
                    lblUsername.Text = directModel.GuidOwnerName;
                    lblSubTitle.Text = "Do you want to Spark with this person?";
                    this.type = EventTypes.Spark;
                    BtnAccept_Click(null, null);
                }
                else
                {
                    lblSubTitle.Text = "Sneaky bastard beaming with 2 phones";
                    btnAccept.Text = "Cancel";
                    lblUsername.Text = "";
                    this.type = EventTypes.None;
                }
            }
            else
            {
                lblSubTitle.Text = "The sparked user doesnt exist";
                btnAccept.Text = "Beamed with unknown";
                lblUsername.Text = "";
                this.type = EventTypes.None;
            }
        }

        /// <summary>
        /// Posts the scanned guid to Spark/CheckQR. Unlike the NFC and direct paths, a valid code
        /// does not spark at once: the user must tap Accept.
        /// </summary>
        private async void LoadQrDetails(string guid)
        {
            var jsonRequestObject = JsonConvert.SerializeObject(new QrInfoModel()
            {
                QrGuid = guid
            });

            var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/CheckQR", jsonRequestObject, UserControl.UserGuid);
            var responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<QrInfoModel>>(response.Content);
            if (responseObject == null)
            {
                return;
            }
            qrInfo = responseObject.Object;

            if (qrInfo.GuidIsInDatabase)
            {
                // The code is compared with the user's own QRGuid, not with UserGuid.
                if (qrInfo.QrGuid != UserControl.QRGuid)
                {
                    lblUsername.Text = qrInfo.GuidOwnerName;
                    lblSubTitle.Text = "Do you want to Spark with this person?";
                    this.type = EventTypes.Spark;
                }
                else
                {
                    lblSubTitle.Text = "This is your own QR code how did you do this?";
                    btnAccept.Text = "Close popup";
                    lblUsername.Text = "";
                    this.type = EventTypes.None;
                }
            }
            else
            {
                lblSubTitle.Text = "This QR code is not in our database, please stop doing this";
                btnAccept.Text = "Close popup";
                lblUsername.Text = "";
                this.type = EventTypes.None;
            }
        }

        /// <summary>
        /// Closes the top popup with no request, whatever type holds.
        /// </summary>
        void BtnCancel_Click(object sender, EventArgs args)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// The request methods are async void and are not awaited, so PopAsync closes the popup
        /// while their request is still running. Their toasts and alerts appear after it has
        /// closed.
        /// </summary>
        void BtnAccept_Click(object sender, EventArgs args)
        {
            switch (this.type)
            {
                case EventTypes.Spark:
                    SparkUser();
                    break;
                case EventTypes.Add:
                    // An empty entry falls back to the serial. With no text and serial "A1", the
                    // tag is stored as "A1".
                    nfcInfo.TagDescName = (string.IsNullOrEmpty(entryTagName.Text) ? nfcInfo.TagSerial : entryTagName.Text);
                    AddNFCTag();
                    break;
                case EventTypes.Remove:
                    DelNFCTag();
                    break;
                case EventTypes.None:
                    break;
                default:
                    break;
            }

            PopupNavigation.Instance.PopAsync();

        }

        /// <summary>
        /// Sends the whole nfcInfo, including the TagDescName just set in BtnAccept_Click, to
        /// Spark/AddTag.
        /// </summary>
        private async void AddNFCTag()
        {
            var jsonRequestObject = JsonConvert.SerializeObject(nfcInfo);
            var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/AddTag", jsonRequestObject,UserControl.UserGuid);
            var responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(response.Content);

            // Replies are matched by exact string, so this spelling must match what the server
            // sends. NFCTags is only extended on "Success", which keeps it in step with the
            // server. No reply at all is a failure too.
            if (responseObject?.Response == "Success")
            {
                ToastMessage.Show("Tag successfully added");
                UserControl.NFCTags.Add(nfcInfo);
            }
            else if (responseObject?.Response == "Limit Exceded")
            {
                ToastMessage.Show("You have exceded the max Tag limit on your account (4)");
            }
            else
            {
                ToastMessage.Show("There was a problem adding the tag, please try again later");
                // Logs the reply's Object. With no reply at all it logs null.
                LogControl log = new LogControl(true);
                log.Log(responseObject?.Object, "Add tag to user");
            }

        }

        /// <summary>
        /// Sends nfcInfo to Spark/DelTag. The local list is changed only after the server replies
        /// "Success".
        /// </summary>
        private async void DelNFCTag()
        {
            var jsonRequestObject = JsonConvert.SerializeObject(nfcInfo);
            var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/DelTag", jsonRequestObject, UserControl.UserGuid);
            var responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(response.Content);

            if (responseObject?.Response == "Success")
            {
                ToastMessage.Show("Tag successfully removed");
                // Tags are matched by serial. The loop keeps the last match, so only one entry is
                // removed even if the serial appears twice. Removing after the loop leaves the
                // collection unchanged while it is being enumerated.
                NFCInfoModel delTag = null;
                foreach (var tag in UserControl.NFCTags)
                {
                    if (tag.TagSerial == nfcInfo.TagSerial)
                    {
                        delTag = tag;
                    }
                }
                if (delTag != null)
                {
                    UserControl.NFCTags.Remove(delTag);
                }
            }
            else
            {
                ToastMessage.Show("There was a problem removing the tag, please try again");
                LogControl Log = new LogControl(true);
                Log.Log(responseObject?.Object, "Delete tag from user");
            }

        }

        /// <summary>
        /// Sends the spark request that matches sparktype. NFC and QR requests include the device's
        /// last known location, while direct ones do not. On "Success" both side pages are
        /// refreshed. "Duplicate" gives a toast, and anything else, including no reply, gives an
        /// alert and a log entry.
        /// </summary>
        private async void SparkUser()
        {
            CustomWebRequestObject<string> responseObject;
            if (sparktype == SparkType.NFC)
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                Plugin.Geolocator.Abstractions.Position myLocation;
                // A null result or an exception gives a new empty Position, so the request is
                // still sent without a location fix.
                try { myLocation = await locator.GetLastKnownLocationAsync() ?? new Plugin.Geolocator.Abstractions.Position(); } catch { myLocation = new Plugin.Geolocator.Abstractions.Position(); }

                // Only the times of day are compared, and the timestamp comes first. A fix at
                // 10:00 read at 10:30 gives -30 minutes, which passes the check below.
                var ageOfLocation = myLocation.Timestamp.TimeOfDay - DateTime.Now.TimeOfDay;
                var difMinutes = ageOfLocation.TotalMinutes;

                // Both branches build the same NFCSparkDataModel and post it to Spark/SparkTag.
                // The location's age does not change what is sent or how the reply is handled.
                if (difMinutes <= 20)
                {
                    var request = new NFCSparkDataModel()
                    {
                        LocationLat = myLocation.Latitude,
                        LocationLong = myLocation.Longitude,
                        nfcTagInfo = this.nfcInfo
                    };

                    var jsonRequestObject = JsonConvert.SerializeObject(request);
                    var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/SparkTag", jsonRequestObject, UserControl.UserGuid);
                    responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(response.Content);
                    if (responseObject?.Response == "Success")
                    {
                        // The pages are refreshed through static members, so this works even
                        // though the popup may already be closed.
                        RightPage.InvokeStaticUpdate();
                        LeftPage.UpdateFriends();
                    }
                    else if (responseObject?.Response == "Duplicate")
                    {
                        ToastMessage.Show("You have already sparked with this user");
                    }
                    else
                    {
                        await DisplayAlert("Spark", "There was a problem Sparking with this user, please try again later", "OK");
                        LogControl Log = new LogControl(true);
                        Log.Log(responseObject?.Object, "Connect 2 users");
                    }
                }
                else
                {
                    // Same request, endpoint and reply handling as the branch above.
                    var request = new NFCSparkDataModel()
                    {
                        LocationLat = myLocation.Latitude,
                        LocationLong = myLocation.Longitude,
                        nfcTagInfo = this.nfcInfo
                    };

                    var jsonRequestObject = JsonConvert.SerializeObject(request);
                    var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/SparkTag", jsonRequestObject, UserControl.UserGuid);
                    responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(response.Content);
                    if (responseObject?.Response == "Success")
                    {
                        RightPage.InvokeStaticUpdate();
                        LeftPage.UpdateFriends();
                    }
                    else if (responseObject?.Response == "Duplicate")
                    {
                        ToastMessage.Show("You have already sparked with this user");
                    }
                    else
                    {
                        await DisplayAlert("Spark", "There was a problem Sparking with this user, please try again later", "OK");
                        LogControl Log = new LogControl(true);
                        Log.Log(responseObject?.Object, "Connect 2 users");
                    }
                }
            }
            else if (sparktype == SparkType.QR)
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                Plugin.Geolocator.Abstractions.Position myLocation;
                try { myLocation = await locator.GetLastKnownLocationAsync() ?? new Plugin.Geolocator.Abstractions.Position(); } catch { myLocation = new Plugin.Geolocator.Abstractions.Position(); }

                // The location is written into qrInfo itself, which is then sent whole as the
                // request body.
                qrInfo.LocationLat = myLocation.Latitude;
                qrInfo.LocationLong = myLocation.Longitude;

                var jsonRequestObject = JsonConvert.SerializeObject(qrInfo);
                var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/SparkQR", jsonRequestObject, UserControl.UserGuid);
                responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(response.Content);

                if (responseObject?.Response == "Success")
                {
                    RightPage.InvokeStaticUpdate();
                    LeftPage.UpdateFriends();
                }
                else if (responseObject?.Response == "Duplicate")
                {
                    ToastMessage.Show("You have already sparked with this user");
                }
                else
                {
                    // Shows the reply's Object as a toast before the general alert. With no reply
                    // it is null.
                    ToastMessage.Show(responseObject?.Object);
                    await DisplayAlert("Spark", "There was a problem Sparking with this user, please try again later", "OK");
                    LogControl log = new LogControl(true);
                    log.Log(responseObject?.Object, "Connect 2 users");
                }

            }
            else if (sparktype == SparkType.Direct)
            {
                // Sends the directModel returned by the lookup, without location, to
                // Spark/SparkDirect.
                var jsonRequestObject = JsonConvert.SerializeObject(directModel);
                var response = await RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/SparkDirect", jsonRequestObject, UserControl.UserGuid);
                responseObject = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(response.Content);

                if (responseObject?.Response == "Success")
                {
                    RightPage.InvokeStaticUpdate();
                    LeftPage.UpdateFriends();
                }
                else if (responseObject?.Response == "Duplicate")
                {
                    ToastMessage.Show("You have already sparked with this user");
                }
                else
                {
                    await DisplayAlert("Spark", "There was a problem Sparking with this user, please try again later", "OK");
                    LogControl log = new LogControl(true);
                    log.Log(responseObject?.Object, "Connect 2 users");
                }
            }
        }
    }
}
