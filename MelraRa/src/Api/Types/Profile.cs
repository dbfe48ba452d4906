/*
 * Profile is a serializable user record that extends TransactionKey with identity, role, status
 * and balance fields, and can be filled from an AuthUser.
 */
using JetBrains.Annotations;

namespace Api.Types
{
    public class TransactionKey
    {
        public string transactionKey;
        public string token;
    }

    [System.Serializable]
    public class Profile : TransactionKey
    {
        public int id;
        public string last_name;
        public string first_name;
        public string role;
        public int role_id;
        public int course_id;
        public string nameGuest;
        AuthUser oldUser;
        public int status;
        public string hw_type;
        public int notification;
        public float balance;
        public bool disabled;
        public Profile()
        {
        }

        /// <summary>
        /// Only the listed fields are copied; last_name, id and balance keep their defaults, and
        /// the user itself is kept in oldUser.
        /// </summary>
        public Profile(AuthUser user)
        {
            oldUser = user;
            first_name = user.name;
            this.token = user.token;
            role = user.role;
            role_id = user.role_id;
            status = user.status;
            hw_type = user.hw_type;
            notification = user.notification;
        }

        /// <summary>
        /// Plain concatenation turns a null last_name into an empty string, so the result is
        /// first_name followed by a space.
        /// </summary>
        public string name => first_name + " " + last_name;
    }
}
