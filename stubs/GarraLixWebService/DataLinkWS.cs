// Stand-in for the GarraLix web service (proxy class DataLinkWS and the server behind it): an
// in-process replacement keeping accounts, contacts, publications and error reports in memory,
// shared by every DataLinkWS of the process. Mail it would send is written to standard output.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GarraLix.Addin.GarraLixWebService
{
    public class DataLinkWS
    {
        public const int MaximumCellsToPublish = 1000;

        private class Account
        {
            public string Name;
            public string Email;
            public string Password;
            public readonly List<string> Contacts = new List<string>();
        }

        private class StoredPublication
        {
            public int ID;
            public string Publisher;
            public string Description;
            public int Rows;
            public int Columns;
            public bool Deleted;
            public List<string> Contacts;
            public readonly Dictionary<long, CellData> Cells = new Dictionary<long, CellData>();
        }

        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<int, StoredPublication> _publications = new Dictionary<int, StoredPublication>();
        private static readonly List<string> _errorReports = new List<string>();
        private static int _lastPublicationID = 0;
        private static readonly Random _random = new Random();
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Url is never read, because every call is answered inside this process; a generated
        /// web-service proxy sends each call to the service at its Url.
        /// </summary>
        public string Url;

        /// <summary>The error reports received so far, oldest first.</summary>
        public static string[] ErrorReports
        {
            get { lock (_lock) { return _errorReports.ToArray(); } }
        }

        public CheckStatusResult CheckStatus(string version)
        {
            CheckStatusResult result = new CheckStatusResult();
            result.AllowMoreCalls = true;
            result.Message = "";
            result.SupportEmail = "support@garralix.com";
            result.SupportURL = "http://www.garralix.com/support/";
            result.DownloadURL = "http://www.garralix.com/download/";
            return result;
        }

        public RegisterNewUserResult RegisterNewUser(string email, string name, string password)
        {
            lock (_lock)
            {
                if (!isEmail(email))
                    return RegisterNewUserResult.EmailIsNotAValidEmail;
                if (_accounts.ContainsKey(email))
                    return RegisterNewUserResult.EmailIsAlreadyRegistered;
                Account account = new Account();
                account.Email = email;
                account.Name = name;
                account.Password = password;
                _accounts.Add(email, account);
                return RegisterNewUserResult.Success;
            }
        }

        public LoginResult Login(string email, string password)
        {
            lock (_lock)
            {
                LoginResult result = new LoginResult();
                Account account;
                if (!isEmail(email))
                    result.Result = LoginResultCode.EmailIsNotAValidEmail;
                else if (!_accounts.TryGetValue(email, out account))
                    result.Result = LoginResultCode.EmailIsNotRegistered;
                else if (account.Password != password)
                    result.Result = LoginResultCode.PasswordDoesNotMatchEmail;
                else
                {
                    result.Result = LoginResultCode.Success;
                    result.NameAndEmail = nameAndEmail(account.Email);
                    result.MaximumCellsToPublish = MaximumCellsToPublish;
                }
                return result;
            }
        }

        /// <summary>Gives the account a new random password and mails it (to standard output).</summary>
        public ResetPasswordResult ResetPassword(string email)
        {
            lock (_lock)
            {
                Account account;
                if (!isEmail(email))
                    return ResetPasswordResult.EmailIsNotAValidEmail;
                if (!_accounts.TryGetValue(email, out account))
                    return ResetPasswordResult.EmailIsNotRegistered;
                const string letters = "abcdefghjkmnpqrstuvwxyz23456789";
                char[] password = new char[8];
                for (int i = 0; i < password.Length; i++)
                {
                    password[i] = letters[_random.Next(letters.Length)];
                }
                account.Password = new string(password);
                Console.WriteLine("Mail to {0}: your new GarraLix password is {1}", account.Email, account.Password);
                return ResetPasswordResult.Success;
            }
        }

        public ChangePasswordResult ChangePassword(string email, string currentPassword, string newPassword)
        {
            lock (_lock)
            {
                Account account;
                if (!isEmail(email))
                    return ChangePasswordResult.EmailIsNotAValidEmail;
                if (!_accounts.TryGetValue(email, out account))
                    return ChangePasswordResult.EmailIsNotRegistered;
                if (account.Password != currentPassword)
                    return ChangePasswordResult.PasswordDoesNotMatchEmail;
                account.Password = newPassword;
                return ChangePasswordResult.Success;
            }
        }

        public void ReportError(string email, string exception, string information)
        {
            string report = string.Format("Error report from {0}: {1}{2}{3}", email, information, Environment.NewLine, exception);
            lock (_lock)
            {
                _errorReports.Add(report);
            }
            Console.WriteLine(report);
        }

        /// <summary>The contact must have an account; its name comes back.</summary>
        public AddContactResult AddContact(string email, string password, string contactEmail, out string contactName)
        {
            lock (_lock)
            {
                Account user = authenticate(email, password);
                Account contact;
                contactName = null;
                if (!isEmail(contactEmail))
                    return AddContactResult.EmailIsNotAValidEmail;
                if (!_accounts.TryGetValue(contactEmail, out contact))
                    return AddContactResult.EmailIsNotRegistered;
                if (!user.Contacts.Contains(contact.Email))
                    user.Contacts.Add(contact.Email);
                contactName = contact.Name;
                return AddContactResult.Success;
            }
        }

        public NameAndEmail[] GetUserContacts(string email, string password)
        {
            lock (_lock)
            {
                return namesAndEmails(authenticate(email, password).Contacts);
            }
        }

        public PublicationResult CreateNewPublication(string email, string password, string description, int rows, int columns,
            CellData[] cellData, string[] contacts, out int publicationId)
        {
            lock (_lock)
            {
                Account user = authenticate(email, password);
                StoredPublication publication = new StoredPublication();
                publication.ID = publicationId = ++_lastPublicationID;
                publication.Publisher = user.Email;
                publication.Description = description;
                publication.Rows = rows;
                publication.Columns = columns;
                publication.Contacts = new List<string>(contacts);
                storeCells(publication, cellData);
                _publications.Add(publication.ID, publication);
                return success();
            }
        }

        public PublicationResult GetPublication(string email, string password, int publicationID, out Publication publication)
        {
            lock (_lock)
            {
                StoredPublication stored;
                PublicationResult result = find(email, password, publicationID, false, out stored);
                publication = stored == null ? null : copy(stored, stored.Rows, stored.Columns);
                return result;
            }
        }

        public PublicationResult GetPublicationData(string email, string password, int publicationID, CellLocation[] locations,
            out CellData[] data, out string description)
        {
            lock (_lock)
            {
                StoredPublication stored;
                PublicationResult result = find(email, password, publicationID, false, out stored);
                data = null;
                description = null;
                if (stored != null)
                {
                    description = stored.Description;
                    data = new CellData[locations.Length];
                    for (int i = 0; i < locations.Length; i++)
                    {
                        data[i] = cellAt(stored, locations[i].Row, locations[i].Column);
                    }
                }
                return result;
            }
        }

        /// <summary>The contact's publications that the user may see, data cut to maxRows x maxColumns.</summary>
        public Publication[] GetPublicationPreviewsFromContact(string email, string password, string contactEmail, int maxRows, int maxColumns)
        {
            lock (_lock)
            {
                Account user = authenticate(email, password);
                List<Publication> previews = new List<Publication>();
                foreach (StoredPublication stored in _publications.Values)
                {
                    if (!stored.Deleted && string.Equals(stored.Publisher, contactEmail, StringComparison.OrdinalIgnoreCase) && mayView(stored, user))
                    {
                        previews.Add(copy(stored, Math.Min(maxRows, stored.Rows), Math.Min(maxColumns, stored.Columns)));
                    }
                }
                return previews.ToArray();
            }
        }

        public NameAndEmail[] GetPublicationsContacts(string email, string password, int publicationID)
        {
            lock (_lock)
            {
                StoredPublication stored;
                find(email, password, publicationID, false, out stored);
                return stored == null ? new NameAndEmail[0] : namesAndEmails(stored.Contacts);
            }
        }

        /// <summary>Everyone who publishes something the user may see.</summary>
        public NameAndEmail[] GetAllUsersPublishingToUser(string email, string password)
        {
            lock (_lock)
            {
                Account user = authenticate(email, password);
                List<string> publishers = new List<string>();
                foreach (StoredPublication stored in _publications.Values)
                {
                    if (!stored.Deleted && mayView(stored, user) && !publishers.Contains(stored.Publisher))
                    {
                        publishers.Add(stored.Publisher);
                    }
                }
                return namesAndEmails(publishers);
            }
        }

        public PublicationResult UpdatePublication(string email, string password, int publicationID, string description, string[] contacts)
        {
            lock (_lock)
            {
                StoredPublication stored;
                PublicationResult result = find(email, password, publicationID, true, out stored);
                if (stored != null)
                {
                    stored.Description = description;
                    stored.Contacts = new List<string>(contacts);
                }
                return result;
            }
        }

        public PublicationResult UpdatePublicationData(string email, string password, int publicationID, CellData[] cellData)
        {
            lock (_lock)
            {
                StoredPublication stored;
                PublicationResult result = find(email, password, publicationID, true, out stored);
                if (stored != null)
                {
                    storeCells(stored, cellData);
                }
                return result;
            }
        }

        public PublicationResult DeletePublication(string email, string password, int publicationID)
        {
            lock (_lock)
            {
                StoredPublication stored;
                PublicationResult result = find(email, password, publicationID, true, out stored);
                if (stored != null)
                {
                    stored.Deleted = true;
                }
                return result;
            }
        }

        private static bool isEmail(string email)
        {
            return email != null && EmailPattern.IsMatch(email);
        }

        /// <summary>Throws, as a service fault would, when the e-mail and password don't match an account.</summary>
        private static Account authenticate(string email, string password)
        {
            Account account;
            if (email == null || !_accounts.TryGetValue(email, out account) || account.Password != password)
            {
                // A generated web-service proxy reports a server fault as a SoapException; this
                // stub throws UnauthorizedAccessException instead.
                throw new UnauthorizedAccessException("Server was unable to process request. ---> The e-mail and password do not match.");
            }
            return account;
        }

        private static bool mayView(StoredPublication publication, Account user)
        {
            return string.Equals(publication.Publisher, user.Email, StringComparison.OrdinalIgnoreCase)
                || publication.Contacts.Exists(delegate(string contact) { return string.Equals(contact, user.Email, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>Finds the publication the user may see (or, with ownerOnly, change); stored stays null on failure.</summary>
        private static PublicationResult find(string email, string password, int publicationID, bool ownerOnly, out StoredPublication stored)
        {
            Account user = authenticate(email, password);
            stored = null;
            StoredPublication publication;
            if (!_publications.TryGetValue(publicationID, out publication))
                return failure(PublicationResultCode.PublicationDoesNotExist, "The publication does not exist.");
            if (publication.Deleted)
                return failure(PublicationResultCode.PublicationDeleted, string.Format("The publication '{0}' was deleted by its publisher.", publication.Description));
            if (ownerOnly && !string.Equals(publication.Publisher, user.Email, StringComparison.OrdinalIgnoreCase))
                return failure(PublicationResultCode.NotPublicationOwner, string.Format("You are not the publisher of '{0}'.", publication.Description));
            if (!mayView(publication, user))
                return failure(PublicationResultCode.NotAllowedToViewPublication, string.Format("You are no longer allowed to view the publication '{0}'.", publication.Description));
            stored = publication;
            return success();
        }

        private static PublicationResult success()
        {
            return failure(PublicationResultCode.Success, null);
        }

        private static PublicationResult failure(PublicationResultCode code, string message)
        {
            PublicationResult result = new PublicationResult();
            result.ResultCode = code;
            result.ErrorMessage = message;
            return result;
        }

        private static void storeCells(StoredPublication publication, CellData[] cellData)
        {
            foreach (CellData cell in cellData)
            {
                if (cell.Row >= 1 && cell.Row <= publication.Rows && cell.Column >= 1 && cell.Column <= publication.Columns)
                {
                    publication.Cells[(long)cell.Row * 100000 + cell.Column] = cellAt(cell);
                }
            }
        }

        private static CellData cellAt(StoredPublication publication, int row, int column)
        {
            CellData stored;
            publication.Cells.TryGetValue((long)row * 100000 + column, out stored);
            CellData cell = cellAt(stored);
            cell.Row = row;
            cell.Column = column;
            return cell;
        }

        /// <summary>A copy, so that the caller's objects and the store never share state.</summary>
        private static CellData cellAt(CellData source)
        {
            CellData cell = new CellData();
            if (source != null)
            {
                cell.Row = source.Row;
                cell.Column = source.Column;
                cell.Data = source.Data;
                cell.Format = source.Format;
            }
            return cell;
        }

        private static Publication copy(StoredPublication stored, int rows, int columns)
        {
            Publication publication = new Publication();
            publication.PublicationID = stored.ID;
            publication.Description = stored.Description;
            publication.Rows = stored.Rows;
            publication.Columns = stored.Columns;
            List<CellData> data = new List<CellData>();
            for (int row = 1; row <= rows; row++)
            {
                for (int column = 1; column <= columns; column++)
                {
                    data.Add(cellAt(stored, row, column));
                }
            }
            publication.Data = data.ToArray();
            return publication;
        }

        private static NameAndEmail nameAndEmail(string email)
        {
            Account account;
            NameAndEmail result = new NameAndEmail();
            result.Email = email;
            result.Name = _accounts.TryGetValue(email, out account) ? account.Name : "";
            return result;
        }

        private static NameAndEmail[] namesAndEmails(List<string> emails)
        {
            return emails.ConvertAll<NameAndEmail>(nameAndEmail).ToArray();
        }
    }
}
