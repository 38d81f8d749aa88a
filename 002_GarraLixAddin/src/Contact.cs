using System;
using GarraLix.Addin.GarraLixWebService;

namespace GarraLix.Addin
{
    /// <summary>
    /// A GarraLix user as shown in the contact lists. Two contacts are equal when their e-mail
    /// addresses are, since the service returns new objects for the same person.
    /// </summary>
    public class Contact
    {
        private readonly string _name;
        private readonly string _email;

        public Contact(string name, string email)
        {
            // A null name becomes empty, so ToString falls back to the e-mail alone; the e-mail is
            // stored as given and may be null.
            _name = name == null ? string.Empty : name;
            _email = email;
        }

        public Contact(NameAndEmail nameAndEmail) : this(nameAndEmail.Name, nameAndEmail.Email)
        {
        }

        public string Name
        {
            get { return _name; }
        }

        public string Email
        {
            get { return _email; }
        }

        public static Contact[] FromArray(NameAndEmail[] namesAndEmails)
        {
            // A null array throws on Length, and an empty one gives an empty result.
            Contact[] contacts = new Contact[namesAndEmails.Length];
            for (int i = 0; i < namesAndEmails.Length; i++)
            {
                contacts[i] = new Contact(namesAndEmails[i]);
            }
            return contacts;
        }

        public override string ToString()
        {
            // A name N with e-mail E gives "N (E)", and an empty name gives just "E".
            return Utility.IsNullOrEmpty(_name) ? _email : string.Format("{0} ({1})", _name, _email);
        }

        public override bool Equals(object obj)
        {
            Contact other = obj as Contact;
            return other != null && string.Equals(_email, other._email, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lower-casing makes addresses that differ only in letter case hash alike, as Equals
            // treats them as equal; a null e-mail hashes to 0.
            return _email == null ? 0 : _email.ToLowerInvariant().GetHashCode();
        }
    }
}
