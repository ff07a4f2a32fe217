/*
 * Declares a WCF service contract whose single operation returns a list of RemotePreferenceItem
 * values.
 */
using System.ServiceModel;
using System.Collections.Generic;

namespace Flow.Common
{
    #region Preferences
    [ServiceContract]
    public interface IRemotePreferences
    {
        [OperationContract]
        List<RemotePreferenceItem> GetPreferenceKeys();
    }
    #endregion
}
