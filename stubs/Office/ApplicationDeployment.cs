// Stand-in for System.Deployment.Application.ApplicationDeployment: Mono's System.Deployment.dll
// is empty. The add-in is never network deployed here.
using System;

namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("The application is not network deployed."); }
        }

        public Version CurrentVersion
        {
            get { return null; }
        }
    }
}
