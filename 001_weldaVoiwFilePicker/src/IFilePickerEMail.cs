/*
 * Extends IFilePickerDocument with settable mail fields: a subject, received and sent dates, and
 * sender and recipient strings.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerEMail : IFilePickerDocument, IFilePickerItem
    {
        string Subject {
            get;
            set;
        }

        /// <summary>
        /// ReceivedDate and SentDate are non-nullable, unlike CreatedDate on IFilePickerItem, so an
        /// unset value reads as default(DateTime).
        /// </summary>
        DateTime ReceivedDate {
            get;
            set;
        }

        DateTime SentDate {
            get;
            set;
        }

        string From {
            get;
            set;
        }

        string To {
            get;
            set;
        }

        string CC {
            get;
            set;
        }

        string BCC {
            get;
            set;
        }
    }
}
