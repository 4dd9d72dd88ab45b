/*
 * Holds Outlook message class strings for filed, queued, sent and error items, plus standard
 * classes for notes, S/MIME, reports, appointments and archive stubs. Each dotted suffix narrows
 * its parent, so a prefix test on Filed also matches its reply, forward and EAS forms.
 */
namespace dalveMex
{
    /// <summary>
    /// Message classes set on items; the filed, sent and queued forms all begin with
    /// weldaVoMessageClass, so a prefix test on it matches each of them.
    /// </summary>
    public static class MessageClasses
    {
        public const string Filed = "IPM.Note.WorkSite.Ems.Filed";
        public const string FiledReplied = "IPM.Note.WorkSite.Ems.Filed.Re";
        public const string FiledForwarded = "IPM.Note.WorkSite.Ems.Filed.Fw";
        public const string Queued = "IPM.Note.WorkSite.Ems.Queued";
        public const string Error = "IPM.Note.WorkSite.Ems.Error";
        public const string Sent = "IPM.Note.WorkSite.Ems.Sent";
        public const string SentFiledReplied = "IPM.Note.WorkSite.Ems.Sent.Re";
        public const string SentFiledForwarded = "IPM.Note.WorkSite.Ems.Sent.Fw";
        /// <summary>
        /// Each EAS form extends the matching reply or forward class by one segment.
        /// </summary>
        public const string FiledRepliedEAS = "IPM.Note.WorkSite.Ems.Filed.Re.EAS";
        public const string FiledForwardedEAS = "IPM.Note.WorkSite.Ems.Filed.Fw.EAS";
        public const string SentFiledRepliedEAS = "IPM.Note.WorkSite.Ems.Sent.Re.EAS";
        public const string SentFiledForwardedEAS = "IPM.Note.WorkSite.Ems.Sent.Fw.EAS";
        public const string weldaVoMessageClass = "IPM.Note.WorkSite.Ems";
        /// <summary>
        /// NDRClass begins with REPORT, so an IPM.Note prefix test misses it.
        /// </summary>
        public const string NDRClass = "REPORT.IPM.Note.NDR";
        public const string QueuedSMIME = "IPM.Note.WorkSite.Ems.Queued.SMIME";
        public const string SMIME = "IPM.Note.SMIME";
        public const string SMIME_Signed = "IPM.Note.SMIME.MultipartSigned";
        public const string IPMNote = "IPM.Note";
        /// <summary>
        /// This value uses upper-case NOTE, so a case-sensitive IPMNote prefix test misses it.
        /// </summary>
        public const string EnterpriseVaultStub = "IPM.NOTE.EnterpriseVault";
        public const string IPMAppointment = "IPM.Appointment";
    }
}
