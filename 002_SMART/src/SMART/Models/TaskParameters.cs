/*
 * Plain data holders with auto-properties and no logic, each grouping the values one kind of task
 * needs, plus a small status result; every member starts at its type's default (null for strings
 * and arrays, false, 0, DateTime.MinValue) until something assigns it.
 */
using System;

namespace SMART.Models
{
    using System;

    public class TaskParameters
    {
        public string Mot { get; set; }
        public string Sig { get; set; }
        public string TechFiscalCode { get; set; }
        public string TechVatNumber { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string TechName { get; set; }
        /// <summary>
        /// DateTime is a value type, so an ActivationDate that was never set reads as
        /// DateTime.MinValue, not null, and cannot be told apart from a real value by a null check.
        /// </summary>
        public DateTime ActivationDate { get; set; }
    }

    public class TaskParametersUpdateFirmware
    {
        public string FileName { get; set; }
        public string Filedata { get; set; }
    }

    public class TaskParametersSetOutOfService
    {
        public string TechFiscalCode { get; set; }
        public string TechVatNumber { get; set; }
    }

    public class TaskParametersChangeOwner
    {
        public string TechName { get; set; }
        public string TechFiscalCode { get; set; }
        public string TechVatNumber { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTime EventDate { get; set; }
        public string OldOwnerVatNumber { get; set; }
        public string NewOwnerVatNumber { get; set; }
        public bool IsHeaderLinesWriteEnabled { get; set; }
        public bool IsEJFormatEnabled { get; set; }
        public string Logo { get; set; }
    }

    public class TaskParametersDWSCommand
    {
        public string CommandType { get; set; }
        public string Command { get; set; }
    }

    public class TaskParametersFiscalExpert
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// ClosureNumber is an int here, while TaskParametersReadDGFE carries its closure number as
        /// a string, so values moving between the two need a conversion.
        /// </summary>
        public int ClosureNumber { get; set; }
        public bool GetZReport { get; set; }
        public bool GetClosure { get; set; }
        public bool GetDGFE { get; set; }
    }
   
   public class TaskParametersFPMCommand
    {
        public string Command { get; set; }
        public string techFiscalCode { get; set; }
        public string techVatNumber { get; set; }
    }
    public class TaskParametersReadDGFE
    {
         public DateTime ReadDGFEDateFrom { get; set; }
         public DateTime ReadDGFEDateTo { get; set; }
         public string ReadDGFEDevice { get; set; }
         public string ReadDGFECashRegister { get; set; }
         public string ReadDGFEClosureNumber { get; set; }
    }

    public class TaskParametersSetLayout
    {
        public Boolean IsHeaderLinesWriteEnabled { get; set; }
        public Boolean IsFooterLinesWriteEnabled { get; set; }
        /// <summary>
        /// FooterLines stays null until assigned, so code reading it has to handle null as well as
        /// an empty array.
        /// </summary>
        public String[] FooterLines { get; set; }
        public Boolean isHeaderLogoEnabled { get; set; }
        public Boolean isFooterLogoEnabled { get; set; }
        /// <summary>
        /// Logo data travels as strings rather than byte arrays; how the bytes are encoded into
        /// them is left to whoever fills these properties.
        /// </summary>
        public String HeaderLogoImageBytes { get; set; }
        public String FooterLogoImageBytes { get; set; }
    }

    public class ToshibaFPStatusResponse
    {
        /// <summary>
        /// These are public fields, not properties; both are long and read as 0 when never set.
        /// </summary>
        public long DGFETotalSpace;
        public long DGFEFreeSpace;
    }
}
