/*
 * Sends start and stop commands for the barcode reader, barcode imager and camera to the helper
 * process as pktAction packets. Each method connects on demand through ConnectionCheck, sends the
 * packet, then blocks in ConnectionWaitReply for up to timeoutDefault seconds while the receive
 * thread queues the reply. Start methods turn that reply into a bool; stop methods discard it.
 * Results the helper produces later arrive as non-ack Completed packets, which ProcessAsyncPackets
 * passes to the three callback properties. Exceptions go to ExceptionHandling and make the start
 * methods return false.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;
    using System.Drawing;
    using System.Net.Sockets;
    using System.Windows.Forms;

    using ZenroLin.Exceptions;
    using ZenroLin.Mobile.Configuration;
    using ZenroLin.Mobile.Devices.Hw.Base.packets;

    public partial class HwClient
    {
        #region Barcode Reader

        /// <summary>
        /// Raised on the async processor thread with the payload and its meta text.
        /// </summary>
        public Action<byte[], string> OnBarcode { get; set; }

        /// <summary>
        /// Returns true only when the reply is an ack for Barcode with Start status. No connection,
        /// a timeout, a reply of another packet type or a thrown error all give false. Scanned data
        /// comes later through OnBarcode.
        /// </summary>
        public bool BarcodeStartScanning()
        {
            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(false))
                {
                    //// Signal start
                    var packetOut = new pktAction();
                    packetOut.Action = ActionType.Barcode;
                    packetOut.Status = ActionStatus.Start;
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    //// wait for a reply
                    var pktReceived = this.ConnectionWaitReply(this.timeoutDefault) as pktAction;
                    // The wait takes the first queued packet of any kind. A null here means either
                    // no packet arrived within timeoutDefault (10 s by default) or the packet was
                    // not a pktAction.
                    if (pktReceived == null)
                    {
                        return false;
                    }

                    /// return status
                    return pktReceived.IsAck && pktReceived.Action == ActionType.Barcode
                           && pktReceived.Status == ActionStatus.Start;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

            // Also reached when no loopback connection to the helper could be made.
            return false;
        }

        /// <summary>
        /// Sends Stop for the barcode reader and waits for the reply only to take it off the queue.
        /// Its content and any timeout are ignored, and the wait blocks the caller for up to
        /// timeoutDefault seconds.
        /// </summary>
        public void BarcodeStopScanning()
        {
            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(false))
                {
                    //// Signal stop
                    var packetOut = new pktAction(); 
                    packetOut.Action = ActionType.Barcode;
                    packetOut.Status = ActionStatus.Stop;
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    //// wait for a reply
                    this.ConnectionWaitReply(this.timeoutDefault);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }
        #endregion Barcode Reader

        #region Barcode Imager

        /// <summary>
        /// Raised on the async processor thread; the image may be null if decoding failed. The
        /// receiver owns the image.
        /// </summary>
        public Action<Image> OnBarcodeImagerImage { get; set; }

        /// <summary>
        /// Works like BarcodeStartScanning but for the imager. Caption is passed to the helper in
        /// the packet, and the decoded picture later arrives through OnBarcodeImagerImage.
        /// </summary>
        public bool BarcodeImagerStart(string Caption)
        {
            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(false))
                {
                    //// Signal start
                    var packetOut = new pktAction();
                    packetOut.Action = ActionType.BarcodeImager;
                    packetOut.Status = ActionStatus.Start;
                    packetOut.Caption = Caption;
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    //// wait for a reply
                    var pktReceived = this.ConnectionWaitReply(this.timeoutDefault) as pktAction;
                    if (pktReceived == null)
                    {
                        return false;
                    }

                    /// return status
                    return pktReceived.IsAck && pktReceived.Action == ActionType.BarcodeImager 
                        && pktReceived.Status == ActionStatus.Start;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

            return false;
        }

        /// <summary>
        /// Stop counterpart of BarcodeImagerStart; the reply is awaited and discarded as in
        /// BarcodeStopScanning.
        /// </summary>
        public void BarcodeImagerStop()
        {
            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(false))
                {
                    //// Signal stop
                    var packetOut = new pktAction();
                    packetOut.Action = ActionType.BarcodeImager;
                    packetOut.Status = ActionStatus.Stop;
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    //// wait for a reply
                    this.ConnectionWaitReply(this.timeoutDefault);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }
        #endregion Barcode Imager

        #region Camera

        /// <summary>
        /// Receives the file name of the captured photo.
        /// </summary>
        public Action<string> OnImagerImage { get; set; }

        /// <summary>
        /// Starts the camera with the Imager action, and timestampImage and Caption are carried in
        /// the packet to the helper. True needs an ack for Imager with Start status. The captured
        /// photo's file name comes later through OnImagerImage, only for completed packets flagged
        /// IsFileName.
        /// </summary>
        public bool CameraStart(bool timestampImage, string Caption)
        {
            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(false))
                {
                    //// Signal start
                    var packetOut = new pktAction();
                    packetOut.Action = ActionType.Imager;
                    packetOut.Status = ActionStatus.Start;
                    packetOut.TimestampImage = timestampImage;
                    packetOut.Caption = Caption;
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    //// wait for a reply
                    var pktReceived = this.ConnectionWaitReply(this.timeoutDefault) as pktAction;
                    if (pktReceived == null)
                    {
                        return false;
                    }

                    /// return status
                    return pktReceived.IsAck && pktReceived.Action == ActionType.Imager && pktReceived.Status == ActionStatus.Start;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

            // A failed connection and an exception both end here with false.
            return false;
        }

        /// <summary>
        /// Sends Stop for the Imager action; the reply is consumed and ignored.
        /// </summary>
        public void CameraStop()
        {
            try
            {
                /// Ensure connected
                if (this.ConnectionCheck(false))
                {
                    //// Signal stop
                    var packetOut = new pktAction();
                    packetOut.Action = ActionType.Imager;
                    packetOut.Status = ActionStatus.Stop;
                    PacketHelper.PacketSend(this.clientConnection, packetOut, true);

                    //// wait for a reply
                    this.ConnectionWaitReply(this.timeoutDefault);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }
        #endregion Camera
    }
}
