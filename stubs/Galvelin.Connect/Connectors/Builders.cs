// Stand-in for the post office connector builders: they build the folder post office connectors
// (see FolderPostOfficeConnector) and the DoH personal profile stand-in.
using System;
using Galvelin.Connect;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices;
using Galvelin.Connectivity.Core.Settings;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.Builders
{
    public class CommonPostOfficeConnectorBuilder
    {
        private PostOfficeEnvironmentTypeEnum _postOfficeEnvironmentType;
        private TimeSpan _timeout = TimeSpan.FromMinutes(5);

        public CommonPostOfficeConnectorBuilder ForPostOfficeEnvironmentType(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            _postOfficeEnvironmentType = postOfficeEnvironmentType;
            return this;
        }

        public CommonPostOfficeConnectorBuilder SetTimeout(TimeSpan timeout)
        {
            _timeout = timeout;
            return this;
        }

        /// <summary>The connector of the environment; a HAAD environment's connector is also an IDrgConnector.</summary>
        public IPostOfficeConnector BuildWithCustomConnectivitySettings(IConnectivitySettings connectivitySettings)
        {
            return Galvelin.Connect.Services.XmlEnvironmentFactory.IsHaad(_postOfficeEnvironmentType)
                ? new HaadFolderPostOfficeConnector(_postOfficeEnvironmentType, _timeout, connectivitySettings)
                : new FolderPostOfficeConnector(_postOfficeEnvironmentType, _timeout, connectivitySettings);
        }
    }

    public class DhaMembersConnectorBuilder
    {
        private TimeSpan _timeout = TimeSpan.FromMinutes(5);

        public DhaMembersConnectorBuilder SetTimeout(TimeSpan timeout)
        {
            _timeout = timeout;
            return this;
        }

        public IDhaMembersConnector BuildWithCustomConnectivitySettings(IConnectivitySettings connectivitySettings)
        {
            return new FolderDhaMembersConnector(_timeout, connectivitySettings);
        }
    }

    public class PersonalProfileConnectorBuilder
    {
        public IPersonalProfileConnector BuildWithCustomConnectivitySettings(IConnectivitySettings connectivitySettings)
        {
            return new DohPersonalProfileConnector(connectivitySettings);
        }
    }
}
