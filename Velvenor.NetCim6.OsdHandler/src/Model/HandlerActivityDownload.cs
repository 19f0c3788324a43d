/*
 * Observable download activity that adds transfer speed and transfer method to the progress model.
 * SetTransferSpeed takes a byte rate, derives bit, kilo and mega rates by integer division by 1024
 * and multiplication by 8, and builds a readable speed message, raising a change notification for
 * each property it sets.
 */
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerActivityDownload : HandlerActivityProgress
    {

        /// <summary>
        /// Setting one rate property directly leaves the other rates and TransferSpeedMessage
        /// unchanged; only SetTransferSpeed keeps all of them consistent.
        /// </summary>
        private long bitsPerSecond;
        private long bytesPerSecond;
        private long kiloBitsPerSecond;
        private long kiloBytesPerSecond;
        private long megaBitsPerSecond;
        private long megaBytesPerSecond;

        private string transferSpeedMessage;
        private string transferMethod;

        public long BitsPerSecond
        {
            get
            {
                return bitsPerSecond;
            }

            set
            {
                bitsPerSecond = value;
                RaisePropertyChanged("BitsPerSecond");
            }
        }

        public long BytesPerSecond
        {
            get
            {
                return bytesPerSecond;
            }

            set
            {
                bytesPerSecond = value;
                RaisePropertyChanged("BytesPerSecond");
            }
        }

        public long KiloBitsPerSecond
        {
            get
            {
                return kiloBitsPerSecond;
            }

            set
            {
                kiloBitsPerSecond = value;
                RaisePropertyChanged("KiloBitsPerSecond");

            }
        }

        public long KiloBytesPerSecond
        {
            get
            {
                return kiloBytesPerSecond;
            }

            set
            {
                kiloBytesPerSecond = value;
                RaisePropertyChanged("KiloBytesPerSecond");

            }
        }

        public long MegaBitsPerSecond
        {
            get
            {
                return megaBitsPerSecond;
            }

            set
            {
                megaBitsPerSecond = value;
                RaisePropertyChanged("MegaBitsPerSecond");
            }
        }

        public long MegaBytesPerSecond
        {
            get
            {
                return megaBytesPerSecond;
            }

            set
            {
                megaBytesPerSecond = value;
                RaisePropertyChanged("MegaBytesPerSecond");
            }
        }

        public string TransferMethod
        {
            get
            {
                return transferMethod;
            }

            set
            {
                transferMethod = value;
                RaisePropertyChanged("TransferMethod");
            }
        }

        public string TransferSpeedMessage
        {
            get
            {
                return transferSpeedMessage;
            }

            set
            {
                transferSpeedMessage = value;
                RaisePropertyChanged("TransferSpeedMessage");
            }
        }

        public void SetTransferSpeed(long bytesPerSecond)
        { 
            BytesPerSecond = bytesPerSecond;
            BitsPerSecond = BytesPerSecond * 8;
            // Each step truncates, and kilobits come from the truncated kilobytes rather than from
            // BitsPerSecond: 1,500,000 B/s gives 12,000,000 bits, 1464 kB, 11712 kbit, 1 MB and 8
            // Mbit.
            KiloBytesPerSecond = BytesPerSecond / 1024;
            KiloBitsPerSecond = KiloBytesPerSecond * 8;
            // Megabytes truncate hard: 2,000,000 B/s gives 1953 kB but only 1 MB, so 8 Mbps.
            MegaBytesPerSecond = KiloBytesPerSecond / 1024;
            MegaBitsPerSecond = MegaBytesPerSecond * 8;

            // Mbps is below 1 exactly when MegaBytesPerSecond truncated to 0, that is under
            // 1,048,576 B/s; 500,000 B/s then reads "3904 kbps (488 kB/s)", while 1,500,000 B/s
            // reads "8 Mbps (1 MB/s)".
            if (MegaBitsPerSecond < 1)
            {
                TransferSpeedMessage = string.Format("{0} kbps ({1} kB/s)", KiloBitsPerSecond, KiloBytesPerSecond);
            }
            else
            {
                TransferSpeedMessage = string.Format("{0} Mbps ({1} MB/s)", MegaBitsPerSecond, MegaBytesPerSecond);
            }
        }


    }
}
