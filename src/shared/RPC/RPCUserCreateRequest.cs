/*
 * Registers a new user via "user/insert" and holds the static user field checks that the login,
 * mail change and password change requests reuse. HasError first runs the device base check and
 * returns its error if there is one. It then requires a user and validates name, password and
 * mail, each check adding to the same error reference. The name rule counts UTF-8 bytes and allows
 * only ASCII letters and digits. Passwords are limited by character count, and a mail address only
 * needs an @ that is neither first nor last.
 */
using System;
using System.Linq;
using System.Text;
using telvelio.system;

namespace telvelio.shared.RPC
{
    class RPCUserCreateRequest : RPCDeviceRequestBase
    {
        public RPCUser User;

        public RPCUserCreateRequest() : base("user/insert") {
        }
        //--------------------------------------------------------------------------------

        public static bool NameHasInvalidCharacters(string name) {
            if (string.IsNullOrWhiteSpace(name)) {
                return true;
            }
            // Only ASCII letters and digits pass, so an underscore, a space or "é" makes the name
            // invalid; blank names are invalid too.
            return !name.ToCharArray().All(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c >= 'A' && c<='Z'));
        }
        //--------------------------------------------------------------------------------
        public static void CheckName(ref RPCError error, string name) {
            // Length is measured in UTF-8 bytes and must be 3 to 31. A too-short name returns
            // before the character check, while a too-long one still gets it and can collect two
            // errors.
            if (string.IsNullOrEmpty(name) || Encoding.UTF8.GetByteCount(name) < 3) {
                RPCError.AddError(ref error, RPCError.NameToShortOrEmpty, "3");
                return;
            } else if (Encoding.UTF8.GetByteCount(name) > 31) {
                RPCError.AddError(ref error, RPCError.NameToLong, "31");
            } 
            if (NameHasInvalidCharacters(name)) {
                RPCError.AddError(ref error, RPCError.NameInvalidCharacters);
            }
        }
        //--------------------------------------------------------------------------------

        public static void CheckPassword(ref RPCError error, string password) {
            // Counted in characters: "abcd" (4) fails, "abcde" (5) passes, and anything over 31 is
            // too long.
            if (string.IsNullOrEmpty(password) || password.Length < 5) {
                RPCError.AddError(ref error, RPCError.PasswordToShortOrEmpty, "5");
            } else if (password.Length > 31) {
                RPCError.AddError(ref error, RPCError.PasswordToLong, "31");
            }
        }
        //--------------------------------------------------------------------------------

        public static void CheckMail(ref RPCError error, string mail) {
            // A null or empty address counts as valid, so mail is optional here.
            bool valid = false;
            if (string.IsNullOrEmpty(mail)) {
                valid = true;
            }
            if (!valid) {
                try {
                    // For "a@b" the index is 1 and the length is 3, and 1 > 0 and 1 < 2 both hold,
                    // so it passes; "@b" and "a@" fail. Only the first @ is looked at. Any
                    // exception goes to EH.Handle and leaves the address invalid.
                    var index = mail.IndexOf('@');
                    valid = index > 0 && index < mail.Length - 1;
                } catch (Exception e) {
                    EH.Handle(e, typeof(RPCUserCreateRequest));
                }
            }
            if (!valid) {
                RPCError.AddError(ref error, RPCError.EmailInvalid);
            }
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            RPCError error = base.HasError();
            // A device-level error is returned alone, without any user checks.
            if (error != null) {
                return error;
            }
            if (User == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            // All three checks run even when an earlier one fails, so one response can report
            // several problems.
            CheckName(ref error, User.Name);
            CheckPassword(ref error, User.Password);
            CheckMail(ref error, User.Email);
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            writer.WriteEx(User);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            User = reader.ReadObjectEx<RPCUser>();
        }
        //--------------------------------------------------------------------------------
    }
}
