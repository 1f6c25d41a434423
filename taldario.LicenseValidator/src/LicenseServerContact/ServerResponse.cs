/*
 * Result of a server request that starts as a failure: not contacted, and an activation whose
 * Result is NO_SERVER_CONNECTION until the fields are set.
 */
namespace taldario.LicenseValidator.LicenseServerContact
{
    internal class ServerResponse
    {
        public ServerResponse()
        {
            SuccessfullyContactedServer = false;
            Activation = new Activation {Result = Result.NO_SERVER_CONNECTION};
        }

        public bool SuccessfullyContactedServer { get; set; }

        public Activation Activation { get; set; }
    }
}
