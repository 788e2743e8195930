/*
 * Persistent issue record that links an issue type to the company, device, device file or day
 * header it concerns. It also holds open, close and alert timestamps, an alert count and close
 * details. Three computed properties build display values from these references: the newest
 * activity's summary, a type-specific message, and the company. The company is either set directly
 * or reached through the device's store. None of the computed properties is stored, so each is
 * recalculated on every read.
 */
namespace SMART.DataLayer.DevMon
{

    using System;
    using DevExpress.Xpo;

    public class Issues : XPLiteObject
    {
        public Issues(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fIssueId;
        /// <summary>
        /// Key(true) lets the database generate the id on first save, so leave it unset on new
        /// objects.
        /// </summary>
        [Key(true)]
        public int IssueId
        {
            get { return fIssueId; }
            set { SetPropertyValue<int>(nameof(IssueId), ref fIssueId, value); }
        }

        string fSubject;
        public string Subject
        {
            get { return fSubject; }
            set { SetPropertyValue<string>(nameof(Subject), ref fSubject, value); }
        }

        string fDescription;
        /// <summary>
        /// Unlimited size maps to a large text column. For REJ and TSN issues on devices whose
        /// product code is RRJ, CustomDescription inserts this text as the number of files.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Description
        {
            get { return fDescription; }
            set { SetPropertyValue<string>(nameof(Description), ref fDescription, value); }
        }

        /// <summary>
        /// The association names on this and the other references pair each one with a collection
        /// on the referenced type. CustomDescription reads NickName through this reference.
        /// </summary>
        Devices fDeviceId;
        [Association(@"IssuesReferencesDevices")]
        public Devices DeviceId
        {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
        }

        DeviceFiles fDeviceFileId;
        [Association(@"IssuesReferencesDeviceFiles")]
        public DeviceFiles DeviceFileId
        {
            get { return fDeviceFileId; }
            set { SetPropertyValue<DeviceFiles>(nameof(DeviceFileId), ref fDeviceFileId, value); }
        }

        DateTime? fOpenTime;
        public DateTime? OpenTime
        {
            get { return fOpenTime; }
            set { SetPropertyValue<DateTime?>(nameof(OpenTime), ref fOpenTime, value); }
        }

        DateTime? fCloseTime;
        public DateTime? CloseTime
        {
            get { return fCloseTime; }
            set { SetPropertyValue<DateTime?>(nameof(CloseTime), ref fCloseTime, value); }
        }

        char? fCloseType;
        public char? CloseType
        {
            get { return fCloseType; }
            set { SetPropertyValue<char?>(nameof(CloseType), ref fCloseType, value); }
        }

        string fCloseReason;
        [Size(SizeAttribute.Unlimited)]
        public string CloseReason
        {
            get { return fCloseReason; }
            set { SetPropertyValue<string>(nameof(CloseReason), ref fCloseReason, value); }
        }

        DateTime? fFirstAlertTime;
        public DateTime? FirstAlertTime
        {
            get { return fFirstAlertTime; }
            set { SetPropertyValue<DateTime?>(nameof(FirstAlertTime), ref fFirstAlertTime, value); }
        }

        DateTime? fLastAlertTime;
        public DateTime? LastAlertTime
        {
            get { return fLastAlertTime; }
            set { SetPropertyValue<DateTime?>(nameof(LastAlertTime), ref fLastAlertTime, value); }
        }

        int? fAlertCount;
        public int? AlertCount
        {
            get { return fAlertCount; }
            set { SetPropertyValue<int?>(nameof(AlertCount), ref fAlertCount, value); }
        }

        IssueTypes fIssueTypeId;
        /// <summary>
        /// Size(3) on a reference sets the width of its foreign-key column to match the
        /// three-character IssueTypes key. The association name pairs this property with
        /// IssueTypes.IssuesCollection.
        /// </summary>
        [Size(3)]
        [Association(@"IssuesReferencesIssueTypes")]
        public IssueTypes IssueTypeId
        {
            get { return fIssueTypeId; }
            set { SetPropertyValue<IssueTypes>(nameof(IssueTypeId), ref fIssueTypeId, value); }
        }
        /// <summary>
        /// Scans every activity once and keeps the one with the latest CreateTime. Because the
        /// comparison is strict, the first one enumerated wins on equal times. Returns null when
        /// there are no activities, otherwise "Action; Owner; Result;". For example, activities at
        /// 09:00 and 10:00 give the 10:00 activity's values.
        /// </summary>
        [NonPersistent]
        public string LastActivityDescription
        {
            get
            {
                Activities a = null;
                foreach (var o in this.ActivitiesCollection)
                {
                    // The first activity seeds the running maximum, so no sentinel date is needed.
                    if (a == null)
                    {
                        a = o;
                        continue;
                    }

                    if (a.CreateTime < o.CreateTime)
                        a = o;
                }

                if (a != null)
                    return string.Format("{0}; {1}; {2};", a.Action, a.Owner, a.Result);

                return null;
            }
        }
        AEDeviceDayHeaders fAEDeviceDayHeaderId;
        [Association(@"IssuesReferencesAEDeviceDayHeaders")]
        public AEDeviceDayHeaders AEDeviceDayHeaderId
        {
            get { return fAEDeviceDayHeaderId; }
            set { SetPropertyValue<AEDeviceDayHeaders>(nameof(AEDeviceDayHeaderId), ref fAEDeviceDayHeaderId, value); }
        }

        Companies fCompanyId;
        [Association(@"IssuesReferencesCompanies")]
        public Companies CompanyId
        {
            get { return fCompanyId; }
            set { SetPropertyValue<Companies>(nameof(CompanyId), ref fCompanyId, value); }
        }
        /// <summary>
        /// The association name links this collection to the Activities objects that reference this
        /// issue. LastActivityDescription reads from it.
        /// </summary>
        [Association(@"ActivitiesReferencesIssues")]
        public XPCollection<Activities> ActivitiesCollection { get { return GetCollection<Activities>(nameof(ActivitiesCollection)); } }
        /// <summary>
        /// Chooses a message by the issue type code. AE1 to AE3 name the company through CompanyId,
        /// the other listed codes name the device through DeviceId.NickName, and any other code
        /// falls back to the type's Name. IssueTypeId must be non-null, and so must whichever
        /// reference the chosen branch reads, or the getter throws NullReferenceException.
        /// </summary>
        [NonPersistent]
        public string CustomDescription
        {
            get
            {
                if (IssueTypeId.IssueTypeId == "AE1")
                    return string.Format("Password AdE scaduta per l'azienda {0}", this.CompanyId.Name);
                else if (IssueTypeId.IssueTypeId == "AE2")
                    return string.Format("La password di AdE scade per l'azienda {0}", this.CompanyId.Name);
                else if (IssueTypeId.IssueTypeId == "AE3")
                    return string.Format("Errore di connessione AdE per l'azienda {0}", this.CompanyId.Name);
                else if (IssueTypeId.IssueTypeId == "AE4")
                    return string.Format("Il dispositivo {0} non è stato trovato in AdE", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "NLS")
                    return string.Format("Il dispositivo {0} non ha la licenza", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "NRD")
                    return string.Format("Il dispositivo {0} è offline", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "NWP")
                    return string.Format("Nessun periodo di lavoro per il dispositivo {0}", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "DGF")
                    return string.Format("Il dispositivo {0} ha la memoria DGFE piena", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "DIF")
                    return string.Format("Il dispositivo {0} ha differenze di IVA", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "OLF")
                    return string.Format("Il dispositivo {0} ha vecchi file da inviare", this.DeviceId.NickName);
                else if (IssueTypeId.IssueTypeId == "REJ")
                {
                    // REJ and TSN branch three ways. A device whose product code is RRJ shows
                    // Description as a file count. Otherwise the device file's FileType chooses
                    // between the VAT-closure text and the lottery-file text, both dated from
                    // DeviceFileId.CreateTime as yyyy-MM-dd. Those two branches need DeviceFileId
                    // to be set.
                    if (this.DeviceId.ProductId.Code == "RRJ")
                        return string.Format("Il dispositivo {0} ha {1} file rifiutati", this.DeviceId.NickName, this.Description);
                    else if (this.DeviceFileId.FileType == "VAT")
                        return string.Format("La chiusura fiscale da {0:yyyy-MM-dd} per il dispositivo {1} è stata rifiutata", this.DeviceFileId.CreateTime, this.DeviceId.NickName);
                    else
                        return string.Format("Il file della lotteria da {0:yyyy-MM-dd} per il dispositivo {1} è stato rifiutato", this.DeviceFileId.CreateTime, this.DeviceId.NickName);
                }
                else if (IssueTypeId.IssueTypeId == "TSN")
                {
                    if (this.DeviceId.ProductId.Code == "RRJ")
                        return string.Format("Il dispositivo {0} ha {1} file bloccati in \"Da inviare\"", this.DeviceId.NickName, this.Description);
                    else if (this.DeviceFileId.FileType == "VAT")
                        return string.Format("La chiusura fiscale da {0:yyyy-MM-dd} per il dispositivo {1} è bloccata in \"Invio\"", this.DeviceFileId.CreateTime, this.DeviceId.NickName);
                    else
                        return string.Format("Il file della lotteria da {0:yyyy-MM-dd} per il dispositivo {1} è bloccato in \"Da inviare\"", this.DeviceFileId.CreateTime, this.DeviceId.NickName);
                }
                else
                    return IssueTypeId.Name;
            }
        }

        /// <summary>
        /// Prefers the company set directly on the issue; otherwise it derives the company from the
        /// device through its store. It returns null only when both CompanyId and DeviceId are
        /// null. A device whose StoreId is null makes this getter throw.
        /// </summary>
        [NonPersistent]
        public Companies Company
        {
            get
            {
                if (CompanyId != null)
                    return CompanyId;

                if (DeviceId != null)
                    return DeviceId.StoreId.CompanyId;

                return null;
            }
        }

    }
}
