/*
 * Shows the TCP log events and uploads a firmware file to the device in numbered packets. Tapping
 * upload turns ping off and sends an init message carrying the file length and an upload type
 * taken from the file extension. The reply comes back through the MessagingCenter subscription,
 * which exists only while the page is shown, and an accepted init starts a background loop. That
 * loop sends one packet at a time and waits on currentPacketNoOK and currentPacketSendedOK, which
 * ProcessResponse sets on the main thread from each data reply; it resends on a failed reply until
 * the overall timeout. When the upload finishes, fails, times out or is refused at init,
 * UploadStopped restores the toolbar, upload button and ping.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XF_BrileRix.Common;
using static XF_BrileRix.Evbevio;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public partial class TcpDebugList : AdminContentPage
    {
        /// <summary>
        /// Result of the last data reply: true when the device accepted the packet (cmd 1), false
        /// for cmd 0 or 2; the upload loop reads it only together with currentPacketNoOK.
        /// </summary>
        bool currentPacketSendedOK;
        /// <summary>
        /// Packet id of the last data reply, or a state marker: -1 means the current packet may be
        /// sent, -2 means a packet was sent and its reply is awaited, and 0 or more is the id the
        /// device answered for.
        /// </summary>
        int currentPacketNoOK = -1;

        public TcpDebugList()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            
            // The list is bound to the shared log collection itself, so clearing that collection
            // in ResetEventList_Tapped empties the view.
            BindingContext = DataController.TcpLogEvents;
            slProgress.IsVisible = false;

            // Its extension selects the main module upload type in MC_InitDownload.
            txtFilename.Text = "modelK.imgmain";
        }


        void ResetEventList_Tapped(object sender, System.EventArgs e)
        {
            DataController.TcpLogEvents.Clear();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so a page that reappears does not handle
            // each reply twice, and a hidden page stops reacting to replies.
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            

            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), (evbevioMsgReponse) =>
            {
                // Replies that could not be parsed are dropped without a toast.
                if (evbevioMsgReponse.parsedResponse == null)
                {
                    return;
                }

                // ProcessResponse changes controls and can start the upload, so it is run on the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProcessResponse(evbevioMsgReponse);
                });
            });
        }


        void SwPing_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            
        }


        private void ProcessResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                string toastMsg = "";
                // Only init and data replies are handled; any other message type returns without a
                // toast.
                switch (evbevioMsgReponse.msgType)
                {
                    case Evbevio.MSG_TYPE.FILE_DOWNLOAD_INIT:
                        var f_init = (C_MsgsManager.C_FileDownloadInit_Response)evbevioMsgReponse.parsedResponse;
                        // 1 means accepted and starts packet sending; 0 and 2 end the upload, and
                        // 2 also carries an error code. Any other value does nothing, so the page
                        // stays in its uploading state.
                        switch (Convert.ToInt32(f_init.data_cmd))
                        {
                            case 0:
                                toastMsg = "Unknown error by file download init";
                                UploadStopped();
                                break;
                            case 1:
                                MC_PacketsDownload();
                                toastMsg = "Init OK";
                                break;
                            case 2:
                                toastMsg = "Error " + f_init.data_err + " by file download init";
                                UploadStopped();
                                break;
                        }
                        break;

                    case Evbevio.MSG_TYPE.FILE_DOWNLOAD_DATA:
                        var f_data = (C_MsgsManager.C_FileDownloadData_Response)evbevioMsgReponse.parsedResponse;

                        // A value other than 0, 1 or 2 leaves the flag as it was but still records
                        // the packet id below.
                        switch (Convert.ToInt32(f_data.data_cmd))
                        {
                            case 0:
                                toastMsg = "Unknown error at packet " + f_data.PacketID.ToString() + " download";
                                currentPacketSendedOK = false;
                                break;

                            case 1:
                                currentPacketSendedOK = true;
                                break;

                            case 2:
                                currentPacketSendedOK = false;
                                toastMsg = "Error " + f_data.data_err + " at packet " + f_data.PacketID.ToString() + " download";
                                break;
                        }
                        // the upload loop reads the flag once it sees the packet id, so the id is set last
                        currentPacketNoOK = f_data.PacketID;
                        break;

                    default:
                        return;
                }

                if (toastMsg.Length > 0)
                {
                    Rutine.LongToast(toastMsg);
                }

                return;
            }
            catch (Exception err)
            {
                // Also catches a failed cast when parsedResponse does not match the message type.
                Rutine.LongToast(err.Message);
                Crashes.TrackError(err);
            }
        }

        void Upload_Clicked(object sender, System.EventArgs e)
        {
            // Ping stays off for the whole upload and is turned back on only in UploadStopped.
            DeviceDisplay.KeepScreenOn = true;
            DataController.ReaderConnection.PingEnabled = false;
            MC_InitDownload();
        }

        void Test_Clicked(object sender, System.EventArgs e)
        {
            
        }

        private void MC_InitDownload()
        {
            currentPacketSendedOK = false;
            slDebugToolbar.IsVisible = false;
            slProgress.IsVisible = true;
            slPing.IsVisible = false;

            progressActivity.IsRunning = true;
            bUpload.IsEnabled = false;

            try
            {
                var fName = Path.Combine(DataController.SystemSettings.DeviceDownloadDir, txtFilename.Text);

                if (File.Exists(fName))
                {
                    var cFInfo = new FileInfo(fName);

                    //načítanie typu firmware udaj za poslendou bodkou
                    Evbevio.UPLOAD_TYPE uploadType = Evbevio.UPLOAD_TYPE.MAIN_MODULE_FW;
                    // Takes the text after the last dot: "modelK.imgio" gives IO_MODULE_FW. A name
                    // without a dot, or an unknown extension, keeps the MAIN_MODULE_FW default.
                    switch (fName.Split('.').ToList().LastOrDefault())
                    {
                        case "imgmain":
                            uploadType = Evbevio.UPLOAD_TYPE.MAIN_MODULE_FW;
                            break;

                        case "imgio":
                            uploadType = Evbevio.UPLOAD_TYPE.IO_MODULE_FW;
                            break;

                        case "imggw":
                            uploadType = Evbevio.UPLOAD_TYPE.GATEWAY;
                            break;
                    }

                    // The device's reply is handled in ProcessResponse, whose init case starts the
                    // packet loop.
                    DataController.sendMessages_FileDownloadInit(uploadType, cFInfo.Length, Evbevio.MSG_BUS.IO);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("", "File "+ txtFilename.Text+" does not exists", StringResources.DialogButtonOKText);
                    });
                    // The alert is only queued, so the page is restored right away.
                    UploadStopped();
                }
            }
            catch (Exception err)
            {
                Rutine.LongToast(err.Message + err.StackTrace);
                Crashes.TrackError(err);
                UploadStopped();
            }
        }

        /// <summary>Gives the page back when an upload ends or never starts.</summary>
        private void UploadStopped()
        {
            slProgress.IsVisible = false;
            slDebugToolbar.IsVisible = true;
            slPing.IsVisible = true;
            progressActivity.IsRunning = false;
            bUpload.IsEnabled = true;
            DataController.ReaderConnection.PingEnabled = true;
        }

        private async void MC_PacketsDownload()
        {

            // The loop blocks with Thread.Sleep, so it runs off the main thread and posts every UI
            // change back to it.
            await Task.Run(() =>
            {
                try
                {
                    // If the file is gone by now, the task ends without sending, and the finally
                    // block and UploadStopped still restore the page.
                    var fName = Path.Combine(DataController.SystemSettings.DeviceDownloadDir, txtFilename.Text);

                    if (File.Exists(fName))
                    {
                        // Taken once before the loop, so UploadTimeout limits the whole upload
                        // rather than each packet.
                        DateTime dtSTime = DateTime.Now;

                        byte[] cFile = File.ReadAllBytes(fName);

                        int packetsNo = CalculatePacketsNo(cFile.Length, DataController.SystemSettings.PacketSize);
                        int packetPosition = 0;
                        currentPacketNoOK = -1;

                        // Ids count down while packetPosition counts up. With 4 packets, id 3 is
                        // sent from offset 0 and id 0 carries the end of the file.
                        for (int currentPacket = packetsNo - 1; currentPacket >= 0; currentPacket--)
                        {
                            // Copied so the queued lambda shows this iteration's number.
                            int toDisplay = currentPacket;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lPacketID.Text = toDisplay.ToString("N0");
                            });

                            // The wait ends only when a reply for this very id says the packet was
                            // accepted.
                            while (!(currentPacketNoOK == currentPacket && currentPacketSendedOK))
                            {
                                // Sends when nothing is outstanding (-1) or when the reply for
                                // this packet reported failure. While the id is -2, only the pause
                                // and timeout check run.
                                if ((currentPacketNoOK == currentPacket && currentPacketSendedOK == false) || currentPacketNoOK == -1)
                                {
                                    var currentPacketdata = GetCurrentPacket(cFile, DataController.SystemSettings.PacketSize, packetPosition, currentPacket);
                                    // A null packet leaves the id unchanged, so the next pass
                                    // tries again until the timeout.
                                    if (currentPacketdata != null)
                                    {
                                        // -2 matches neither -1 nor any packet id, so nothing is
                                        // resent and the loop cannot finish until a reply sets the
                                        // id.
                                        currentPacketNoOK = -2; // no ok agdy po odelslai davi 0  nebo 1
                                        DataController.sendMessages_FileDownloadData(currentPacketdata, currentPacket, Evbevio.MSG_BUS.IO);
                                    }


                                }

                                // This pause sets both the resend pace and the polling interval.
                                Thread.Sleep(DataController.SystemSettings.PacketPause);

                                if ((DateTime.Now - dtSTime).TotalSeconds > DataController.SystemSettings.UploadTimeout)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert("Error", StringResources.FirmwareUpgradeTimeoutErrorToast, StringResources.DialogButtonOKText);
                                    });

                                    // Leaves the task without the finished alert; the finally
                                    // block and UploadStopped still run.
                                    return;
                                }
                            }

                            // Lets the next packet go out on its first pass.
                            currentPacketNoOK = -1;

                            packetPosition++;

                            // Id 0 is the last packet sent, so the alert follows the final
                            // acceptance; an empty file has no packets and gets no alert.
                            if (currentPacket == 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Message", "Download finished", StringResources.DialogButtonOKText);
                                });
                            }
                        }

                    }
                    return;
                }
                catch (Exception err)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rutine.LongToast(err.Message + err.StackTrace);
                    });

                    Crashes.TrackError(err);
                    return;
                }
                finally
                {
                    // Runs after success, timeout or error. It also hides progressActivity, which
                    // MC_InitDownload does not show again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        slDebugToolbar.IsVisible = true;
                        slProgress.IsVisible = false;
                        slPing.IsVisible = true;

                        progressActivity.IsRunning = false;
                        progressActivity.IsVisible = false;
                        bUpload.IsEnabled = true;
                    });
                }
            });

            // Runs after the background task has ended, and also turns ping back on.
            UploadStopped();
            txtFilename.IsEnabled = true;
        }

        private int CalculatePacketsNo(long fileLength, int packetSize)
        {
            // Rounds up: 1000 bytes at 256 gives floor 3 plus 1 for the 232-byte remainder, so 4;
            // 1024 bytes gives exactly 4. A packetSize of 0 throws.
            int packetsNo = Convert.ToInt32(Math.Floor((decimal)fileLength / (decimal)packetSize));
            if ((fileLength % packetSize) > 0)
            {
                packetsNo = packetsNo + 1;
            }
            return packetsNo;

        }

        private byte[] GetCurrentPacket(byte[] cFile, int packetSize, int packetPosition, int currentPacket)
        {
            byte[] currentPacketdata;
            int startReadPosition = packetPosition * packetSize;
            try
            {
                int numLen;
                if (currentPacket == 0)
                {
                    // The last packet holds the remainder: 1000 - (4 - 1) * 256 = 232 bytes. An
                    // exact multiple such as 1024 gives a full 256.
                    numLen = (cFile.Length) - (CalculatePacketsNo(cFile.Length, packetSize) - 1) * packetSize;
                    currentPacketdata = new byte[numLen];

                }
                else
                {
                    currentPacketdata = new byte[packetSize];
                    numLen = packetSize;
                }


                // A range error in the copy is caught below, and null makes the caller retry.
                Array.Copy(cFile, startReadPosition, currentPacketdata, 0, numLen);
            }
            catch (Exception err)
            {
                currentPacketdata = null;
                Crashes.TrackError(err);
            }

            return currentPacketdata;
        }

        void btnAdvancedLog_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EventlogListFull(""), false);
        }
    }
}
