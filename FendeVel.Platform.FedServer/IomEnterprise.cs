/*
 * Converts a federation server connection description into a synchronous IomServerAddress of type
 * DataHubServer, copying its name, server, port, description and credentials.
 */
using FendeVel.Unity.DataAccess;

namespace FendeVel.Platform.FedServer {
    public static class IomEnterprise {
        public static FendeVel.Iom.IomServerAddress ToIomServerAddress(FedServerConnect fsc) {
            FendeVel.Iom.IomServerAddress result = new FendeVel.Iom.IomServerAddress();
            result.ServerType = FendeVel.Iom.IomServerTypes.DataHubServer;
            result.Description = fsc.Description;
            result.Synchronous = true;
            result.Name = fsc.Name;
            result.Server = fsc.Server;
            result.Port = fsc.Port;
            // Both fsc and its Credentials must be non-null here.
            result.SetCredentials(fsc.Credentials.UserID, fsc.Credentials.Password);
            return result;
        }
    }
    
}
