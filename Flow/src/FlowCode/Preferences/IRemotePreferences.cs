/*
 * WCF service contract whose single operation returns the list of remote preference items.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Flow.Data;

namespace Flow.FlowCode.Preferences
{
    [ServiceContract]
    public interface IRemotePreferences
    {
        [OperationContract]
        List<RemotePreferenceItem> GetPreferenceKeys();
    }
}
