/*
 * Carries an integer error code with a message and formats them as one readable line.
 * GeneralStatus has the same shape and constructor but is a distinct type.
 */
using System.Text;

namespace Ralnoren.Common.DataStructures
{
    public class ErrorOcurredEventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public ErrorOcurredEventArgs(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
        /// <summary>
        /// For example, code 5 with message "timeout" gives "Error Code: 5, Error Message:
        /// timeout". A null message adds nothing after the label.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Error Code: ");
            sb.Append(ErrorCode);
            sb.Append(", Error Message: ");
            sb.Append(ErrorMessage);
            return sb.ToString();
        }

    }

    public class GeneralStatus : ErrorOcurredEventArgs
    {
        public GeneralStatus(int errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }
}
