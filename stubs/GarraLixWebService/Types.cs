// Stand-in for the data classes of the GarraLix web service's proxy (web reference).
namespace GarraLix.Addin.GarraLixWebService
{
    public class CheckStatusResult
    {
        public string Message;
        public bool AllowMoreCalls;
        public string DownloadURL;
        public string SupportEmail;
        public string SupportURL;
    }

    public enum LoginResultCode { Success, EmailIsNotAValidEmail, EmailIsNotRegistered, PasswordDoesNotMatchEmail }

    public class NameAndEmail
    {
        public string Name;
        public string Email;
    }

    public class LoginResult
    {
        public LoginResultCode Result;
        public NameAndEmail NameAndEmail;
        public int MaximumCellsToPublish;
    }

    public enum RegisterNewUserResult { Success, EmailIsNotAValidEmail, EmailIsAlreadyRegistered }

    public enum ResetPasswordResult { Success, EmailIsNotRegistered, EmailIsNotAValidEmail }

    public enum ChangePasswordResult { Success, EmailIsNotAValidEmail, PasswordDoesNotMatchEmail, EmailIsNotRegistered, AccountIsLocked }

    public enum AddContactResult { Success, EmailIsNotAValidEmail, EmailIsNotRegistered }

    public enum PublicationResultCode { Success, PublicationDoesNotExist, NotAllowedToViewPublication, NotPublicationOwner, PublicationDeleted }

    public class PublicationResult
    {
        public PublicationResultCode ResultCode;
        public string ErrorMessage;
    }

    public class CellData
    {
        public int Row;
        public int Column;
        public string Data;
        public string Format;
    }

    public class CellLocation
    {
        public int Row;
        public int Column;
    }

    public class Publication
    {
        public int PublicationID;
        public string Description;
        public int Rows;
        public int Columns;
        public CellData[] Data;
    }
}
