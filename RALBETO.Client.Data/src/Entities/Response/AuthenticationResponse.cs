/*
 * Pairs the outcome of the student sign-in call with the signed-in User.
 */
namespace RALBETO.Client.Data.Entities.Response
{
    public class AuthenticationResponse
    {
        public ResponseMessage Message { get; set; }
        public User Data { get; set; }
    }
}
