using System;
using System.Collections.Generic;
using System.ServiceModel;

using System.Data;
using System.Linq;
using Flow.Data;
using Flow.Common;
using System.Net.Mail;

namespace Flow.FlowCode.Preferences
{
    /// <summary>
    /// Summary description for RemotePreferences
    /// </summary>
    public class RemotePreferences : IRemotePreferences
    {
        public List<RemotePreferenceItem> GetPreferenceKeys()
        {
            
            FlowPreferences flowPreferences = new FlowPreferences(false);
            SerialDecode serialDecode = new SerialDecode(flowPreferences.PreferenceKeyString("Serial"));  
            List<RemotePreferenceItem> rPreferenceKeys = new List<RemotePreferenceItem>();
            rPreferenceKeys.AddRange(GetFlowPreferenceKeys(flowPreferences));

            switch (serialDecode.Product)
            {
                case SerialEnum.Product.B:
                    TalmeviaPreferences talmeviaPreferences = new TalmeviaPreferences(false);
                    var bPreferences = talmeviaPreferences.PreferenceList.Where(x => x.External == true);
                    foreach (PreferencesItem pItem in bPreferences)
                    {
                        rPreferenceKeys.Add(new RemotePreferenceItem(pItem.Name, "Talmevia", pItem.PrefValue));
                    }
                    break;
                default:
                    break;
            }

            return rPreferenceKeys;
        }

        private List<RemotePreferenceItem> GetFlowPreferenceKeys(FlowPreferences fpIn)
        {            
            List<RemotePreferenceItem> rPreferenceKeys = new List<RemotePreferenceItem>();
            DBConnectionItems dbCI = new DBConnectionItems();
            rPreferenceKeys.Add(new RemotePreferenceItem("DBLocation", "Flow", dbCI.DBLocation));
            rPreferenceKeys.Add(new RemotePreferenceItem("DBName", "Flow", dbCI.DBName));
            rPreferenceKeys.Add(new RemotePreferenceItem("DBLogin", "Flow", dbCI.DBLogin));
            rPreferenceKeys.Add(new RemotePreferenceItem("DBPassword", "Flow", dbCI.DBPassword));
            rPreferenceKeys.Add(new RemotePreferenceItem("FlowVersion", "Flow", VersionHelper.GetFlowVersion));
            rPreferenceKeys.Add(new RemotePreferenceItem("SystemName", "Flow", Environment.MachineName));
            rPreferenceKeys.Add(new RemotePreferenceItem("SystemIP", "Flow", FlowFunctions.GetSystemIP));
            var fPreferences = fpIn.PreferenceList.Where(x => x.External == true);
            foreach(PreferencesItem pItem in fPreferences)
            {
                rPreferenceKeys.Add(new RemotePreferenceItem(pItem.Name, "Flow", pItem.PrefValue));
            }

            return rPreferenceKeys;
        }
    }
}
