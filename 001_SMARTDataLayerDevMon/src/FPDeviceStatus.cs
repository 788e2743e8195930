/*
 * Defines an XPO persistent record of one status reading for a device. It holds the read time, an
 * unbounded raw status text, the last command, several release and status strings, and the DGFE
 * figures. Each row links to a Devices object through a named association and gets its int key
 * generated by XPO, so many readings can be stored for the same device. Nothing is parsed or
 * derived here; callers fill the properties and commit through the Session.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
        
    public class FPDeviceStatus : DevExpress.Xpo.XPLiteObject {
        private Devices fDeviceId;
        private System.DateTime fReadTime;
        private string fFpRawStatusValue;
        private string fLastCommand;
        private string fCpuRel;
        private string fMfRel;
        private char fMfStatus;
        private string fFpStatus;
        private string fFpMateRel;
        private int fFPDeviceStatusId;
        private System.Nullable<int> fDGFEAvailableClosures;
        private short fDGFEUsePercentage;
        private short fDGFESize;
        private short fDGFECardSequenceNumber;
        
        public FPDeviceStatus(Session session)
            : base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// XPO pairs this with the same-named association on Devices, and several FPDeviceStatus
        /// rows may point to one device.
        /// </summary>
        [Association("FPDeviceStatusReferencesDevices")]
        public Devices DeviceId {
            get {
                return this.fDeviceId;
            }
            set {
                base.SetPropertyValue<Devices>(nameof(DeviceId), ref this.fDeviceId, value);
            }
        }

        public System.DateTime ReadTime {
            get {
                return this.fReadTime;
            }
            set {
                base.SetPropertyValue<System.DateTime>(nameof(ReadTime), ref this.fReadTime, value);
            }
        }

        /// <summary>
        /// The size is unlimited, so the full raw value is kept whatever its length, while the
        /// other strings are capped at 50 characters.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string FpRawStatusValue {
            get {
                return this.fFpRawStatusValue;
            }
            set {
                base.SetPropertyValue<string>(nameof(FpRawStatusValue), ref this.fFpRawStatusValue, value);
            }
        }

        [Size(50)]
        public string LastCommand {
            get {
                return this.fLastCommand;
            }
            set {
                base.SetPropertyValue<string>(nameof(LastCommand), ref this.fLastCommand, value);
            }
        }

        [Size(50)]
        public string CpuRel {
            get {
                return this.fCpuRel;
            }
            set {
                base.SetPropertyValue<string>(nameof(CpuRel), ref this.fCpuRel, value);
            }
        }

        [Size(50)]
        public string MfRel {
            get {
                return this.fMfRel;
            }
            set {
                base.SetPropertyValue<string>(nameof(MfRel), ref this.fMfRel, value);
            }
        }

        /// <summary>
        /// A single char, holding '\0' when unset.
        /// </summary>
        public char MfStatus {
            get {
                return this.fMfStatus;
            }
            set {
                base.SetPropertyValue<char>(nameof(MfStatus), ref this.fMfStatus, value);
            }
        }

        [Size(50)]
        public string FpStatus {
            get {
                return this.fFpStatus;
            }
            set {
                base.SetPropertyValue<string>(nameof(FpStatus), ref this.fFpStatus, value);
            }
        }

        [Size(50)]
        public string FpMateRel {
            get {
                return this.fFpMateRel;
            }
            set {
                base.SetPropertyValue<string>(nameof(FpMateRel), ref this.fFpMateRel, value);
            }
        }

        /// <summary>
        /// Key(true) makes XPO generate the key when the object is saved. Before commit a new
        /// object holds 0, so the id cannot tell unsaved readings apart.
        /// </summary>
        [Key(true)]
        public int FPDeviceStatusId {
            get {
                return this.fFPDeviceStatusId;
            }
            set {
                base.SetPropertyValue<int>(nameof(FPDeviceStatusId), ref this.fFPDeviceStatusId, value);
            }
        }

        /// <summary>
        /// Nullable, so a missing value is stored as NULL and stays distinct from a real 0; the
        /// other DGFE fields are plain shorts and cannot express that.
        /// </summary>
        public System.Nullable<int> DGFEAvailableClosures {
            get {
                return this.fDGFEAvailableClosures;
            }
            set {
                base.SetPropertyValue<System.Nullable<int>>(nameof(DGFEAvailableClosures), ref this.fDGFEAvailableClosures, value);
            }
        }

        /// <summary>
        /// A short holds -32768 to 32767. Assigning a larger int needs an explicit cast, which
        /// wraps silently in an unchecked context: 40000 becomes -25536.
        /// </summary>
        public short DGFEUsePercentage {
            get {
                return this.fDGFEUsePercentage;
            }
            set {
                base.SetPropertyValue<short>(nameof(DGFEUsePercentage), ref this.fDGFEUsePercentage, value);
            }
        }

        public short DGFESize {
            get {
                return this.fDGFESize;
            }
            set {
                base.SetPropertyValue<short>(nameof(DGFESize), ref this.fDGFESize, value);
            }
        }

        public short DGFECardSequenceNumber {
            get {
                return this.fDGFECardSequenceNumber;
            }
            set {
                base.SetPropertyValue<short>(nameof(DGFECardSequenceNumber), ref this.fDGFECardSequenceNumber, value);
            }
        }
    }

}
