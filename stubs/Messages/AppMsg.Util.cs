// Stand-in for the product's application message library AppMsg (outside code): the user,
// passkey and name/id types the shared helpers use.
using System;
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    [Flags]
    public enum ListPropertyLevels
    {
        LIST_PROPERTY_LEVEL_PLAN = 128,
        full = 0,
        SUMMARY = 1,
        USER_PROPERTIES = 2,
        SUMMARY_SECURITY_ASSOCIATIONS = 4,
        SUMMARY_PARENT = 8,
        SUMMARY_USERGROUP_ASSOCIATIONS = 16,
        ListPropertyLevelRouter = 32,
        LIST_PROPERTY_LEVEL_ASSOCIATED_CLIENTS = 64
    }

    public class GetUserPropertiesRequest : ProcessingInfoBase
    {
        public ListPropertyLevels level { get; set; }
        public UserEntity user { get; set; }
    }

    public class UserInfo : ProcessingInfoBase
    {
        public UserEntity userEntity { get; set; }
        public string email { get; set; }
        public string fullName { get; set; }
    }

    public class GetUserPropertiesResponse : ProcessingInfoBase
    {
        public List<UserInfo> users { get; set; }
    }

    public enum PasskeyOpType
    {
        SET_PASSKEY = 1,
        REMOVE_PASSKEY_TEMPORARILY = 2
    }

    public class SetPasskeyRequest : ProcessingInfoBase
    {
        public GenericEntity entity { get; set; }
        public ProviderEntity company { get; set; }
        public byte[] currentPasskey { get; set; }
        public int currentPasskeyEncryptionType { get; set; }
        public PasskeyOpType passkeyOpType { get; set; }
    }

    public class ValidateDataSecurityRequest : ProcessingInfoBase
    {
        public SetPasskeyRequest setPasskeyRequest { get; set; }
    }

    public class EntityIdName : ProcessingInfoBase
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class EntityDetails : ProcessingInfoBase
    {
        public List<EntityIdName> entities { get; set; }
    }
}
