/*
 * Holds the security settings of one client of a meter, set only through the constructor. When
 * DevicesSecurityContextsFile builds one per parsed context, both logical names are null if
 * logical names were ignored, and Password is null for an empty password field.
 */
using System.Collections.Generic;
using SelraNix;

namespace Add.DevicesSecurityContexts
{
    public class ClientContext
    {
        public string AssociationObjectLn { get; private set; }

        public string KeysObjectLn { get; private set; }

        public byte ClientId { get; private set; }

        public AuthenticationLevel Level { get; private set; }

        public SecurityPolicy Policy { get; private set; }

        public byte[] Password { get; private set; }

        public List<SecurityKey> Keys { get; private set; }

        public ClientContext(string associationObjectLn, string keysObjectLn, byte clientId,
            AuthenticationLevel level, SecurityPolicy policy, byte[] password, List<SecurityKey> keys)
        {
            AssociationObjectLn = associationObjectLn;
            KeysObjectLn = keysObjectLn;
            ClientId = clientId;
            Level = level;
            Policy = policy;
            Password = password;
            Keys = keys;
        }
    }
}
