/*
 * Holds decoded JWT claims; GetTokenLife gives exp minus iat, the lifetime in seconds.
 */
namespace TeacherPro
{
    class JwtToken
    {
        public int user_id;
        public double iat;
        public double exp;

        internal string raw;


        internal float GetTokenLife()
        {
            return (float) (exp-iat);
        }
    }
}
