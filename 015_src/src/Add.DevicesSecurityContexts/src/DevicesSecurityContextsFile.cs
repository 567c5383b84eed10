/*
 * Reads a text configuration of per-meter security contexts and turns it into a dictionary from
 * meter id to that meter's list of ClientContext objects. Each non-blank, non-comment line
 * describes one meter: its id, then '#'-separated contexts. Each context is six ';'-separated
 * values followed by '|'-separated key entries, which become SecurityKey objects. The path
 * overload reads the lines and wraps I/O failures, the one-argument line overload turns on
 * logical-name validation, and the two-argument overload does all the parsing. Format, range and
 * duplicate errors stop parsing with a DevicesSecurityContextsException, so no partial result is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using SelraNix;
using Add.Utilities;

namespace Add.DevicesSecurityContexts
{
    /// <summary>
    /// Key slot numbers as written in the first value of a key entry; only 0, 1 and 2 are accepted,
    /// and each may appear once per context.
    /// </summary>
    public enum KeyId : byte
    {
        GlobalUnicastEncryptionKey = 0,
        GlobalBroadcastEncryptionKey = 1,
        AuthenticationKey = 2
    }

    /// <summary>
    /// This class handles the reading and parsing of a security contexts client file.
    /// </summary>
    public static class DevicesSecurityContextsFile
    {
        #region private constants

        private const string COMMENT_LINE_START = "//";
        private const char ENTRY_DELIMITER = '#';
        private const char CONTEXT_PARTS_DELIMITER = '|';
        private const char VALUES_DELIMITER = ';';

        /// <summary>
        /// A line needs a meter id and at least one context; e.g. "*#ctx" splits into 2 parts.
        /// </summary>
        private const int ENTRY_PARTS_MIN_COUNT = 2;
        private const int METER_ID_PART_INDEX = 0;
        /// <summary>
        /// Length bounds for a logical device name used as meter id; LDN_MIN_LENGTH - 1 is also the
        /// index where the numeric check starts.
        /// </summary>
        private const int LDN_MIN_LENGTH = 4;
        private const int LDN_MAX_LENGTH = 16;
        
        /// <summary>
        /// Logical names and frame counter instance ids must be exactly this many hexadecimal
        /// characters.
        /// </summary>
        private const int INSTANCE_ID_LENGTH = 12;

        private const int CONTEXT_PART_INDEX = 0;
        /// <summary>
        /// Field positions inside the first '|' segment of a context: association LN;keys LN;client
        /// id;authentication level;policy;password.
        /// </summary>
        private const int CONTEXT_VALUES_COUNT = 6;
        private const int ASSOCIATION_OBJECT_LN_VALUE_INDEX = 0;
        private const int KEYS_OBJECT_LN_VALUE_INDEX = 1;
        private const int CLIENT_ID_VALUE_INDEX = 2;
        private const int AUTHENTICATION_LEVEL_INDEX = 3;
        private const int POLICY_VALUE_INDEX = 4;
        private const int PASSWORD_VALUE_INDEX = 5;

        /// <summary>
        /// Positions inside each key entry: key id;key;frame counter instance id.
        /// </summary>
        private const int KEY_VALUES_COUNT = 3;
        private const int KEY_ID_VALUE_INDEX = 0;
        private const int KEY_VALUE_INDEX = 1;
        private const int FRAME_COUNTER_INSTANCE_ID_INDEX = 2;

        /// <summary>
        /// Meter id that is accepted without the logical device name check.
        /// </summary>
        private const string BROADCAST_METER_ID = "*";

        #endregion

        #region public static methods

        /// <summary>
        /// The try block also covers parsing, so an ArgumentException raised while parsing is
        /// wrapped as well. A DevicesSecurityContextsException passes through unchanged.
        /// </summary>
        public static Dictionary<string, List<ClientContext>> ParseConfigFile(string path)
        {
            try
            {
                var lines = File.ReadAllLines(path);
                return ParseConfigFile(lines);
            }
            catch (ArgumentException e)
            {
                throw new DevicesSecurityContextsException(e, "Error parsing config file - {0}", e.Message);
            }
            catch (IOException e)
            {
                throw new DevicesSecurityContextsException(e, "Error parsing config file - {0}", e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DevicesSecurityContextsException(e, "Error parsing config file - {0}", e.Message);
            }
            catch (NotSupportedException e)
            {
                throw new DevicesSecurityContextsException(e, "Error parsing config file - {0}", e.Message);
            }
            catch (SecurityException e)
            {
                throw new DevicesSecurityContextsException(e, "Error parsing config file - {0}", e.Message);
            }
        }

        public static Dictionary<string, List<ClientContext>> ParseConfigFile(IEnumerable<string> lines)
        {
            // Defaults to validating logical names and frame counter instance ids.
            return ParseConfigFile(lines, false);
        }

        /// <summary>
        /// With ignoreObjectsLogicalNames true, the two LN fields and the key instance ids are
        /// neither validated nor checked for duplicates, they are stored as null, and key entries
        /// may omit the third value.
        /// </summary>
        public static Dictionary<string, List<ClientContext>> ParseConfigFile(IEnumerable<string> lines, bool ignoreObjectsLogicalNames)
        {
            Dictionary<string, List<ClientContext>> contexts = new Dictionary<string, List<ClientContext>>();
            foreach (var l in lines)
            {
                // Lines are trimmed first, so indented comments and whitespace-only lines are
                // skipped.
                var line = l.Trim();
                if (String.IsNullOrEmpty(line) || line.StartsWith(COMMENT_LINE_START))
                {
                    continue;
                }

                // Empty parts are dropped, so repeated or trailing '#' does not create empty
                // contexts; e.g. "M#a##b#" gives three parts.
                var parts = line.Split(new[] { ENTRY_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length < ENTRY_PARTS_MIN_COUNT)
                {
                    throw new DevicesSecurityContextsException("Error parsing config file - entry format is not valid");
                }

                if (parts[METER_ID_PART_INDEX] != BROADCAST_METER_ID && !CheckLogicalDeviceName(parts[METER_ID_PART_INDEX]))
                {
                    throw new DevicesSecurityContextsException("Error parsing config file - MeterId format is not valid");
                }

                // Meter ids must be unique across the whole file, and this includes "*" appearing
                // twice.
                if (contexts.ContainsKey(parts[METER_ID_PART_INDEX]))
                {
                    throw new DevicesSecurityContextsException("Error parsing config file - duplicate MeterId");
                }

                List<ClientContext> clientContexts = new List<ClientContext>();
                for (var i = 1; i < parts.Length; i++)
                {
                    // Segment 0 holds the context values; each later segment is one key entry.
                    var contextParts = parts[i].Split(new[] { CONTEXT_PARTS_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                    // No RemoveEmptyEntries here, so empty fields keep their positions, and an
                    // empty password still counts toward the six values.
                    var contextValues = contextParts[CONTEXT_PART_INDEX].Split(VALUES_DELIMITER);

                    if (contextValues.Length != CONTEXT_VALUES_COUNT)
                    {
                        throw new DevicesSecurityContextsException("Error parsing config file - context format is not valid");
                    }

                    if (!ignoreObjectsLogicalNames)
                    {
                        // Both LNs are format-checked before the duplicate checks. Those duplicate
                        // checks compare only against contexts already parsed for this meter.
                        if (!CheckInstanceId(contextValues[ASSOCIATION_OBJECT_LN_VALUE_INDEX]) ||
                            !CheckInstanceId(contextValues[KEYS_OBJECT_LN_VALUE_INDEX]))
                        {
                            throw new DevicesSecurityContextsException("Error parsing config file - LogicalName is not valid");
                        }

                        if (clientContexts.Any(context => context.AssociationObjectLn == contextValues[ASSOCIATION_OBJECT_LN_VALUE_INDEX]))
                        {
                            throw new DevicesSecurityContextsException("Error in config file - duplicate association objects found");
                        }

                        if (clientContexts.Any(context => context.KeysObjectLn == contextValues[KEYS_OBJECT_LN_VALUE_INDEX]))
                        {
                            throw new DevicesSecurityContextsException("Error in config file - duplicate key objects found");
                        }
                    }
                    
                    byte clientId;
                    if (!Byte.TryParse(contextValues[CLIENT_ID_VALUE_INDEX], out clientId))
                    {
                        throw new DevicesSecurityContextsException("Error parsing config file - ClientId is not valid");
                    }

                    // Client ids must be unique within one meter, but the same id may appear under
                    // different meters.
                    if (clientContexts.Any(context => context.ClientId == clientId))
                    {
                        throw new DevicesSecurityContextsException("Error in config file - duplicate ClientId found");
                    }

                    // IsDefined with a string checks enum member names, so the level must be
                    // written by its exact, case-matching name, not as a number.
                    if (!Enum.IsDefined(typeof(AuthenticationLevel), contextValues[AUTHENTICATION_LEVEL_INDEX]))
                    {
                        throw new DevicesSecurityContextsException("Error parsing config file - AuthenticationLevel is not valid");
                    }
                        
                    var level = (AuthenticationLevel)Enum.Parse(typeof(AuthenticationLevel), contextValues[AUTHENTICATION_LEVEL_INDEX]);
                    
                    byte policyValue;
                    // The policy, in contrast, is written as a decimal number that must equal a
                    // defined SecurityPolicy value; e.g. "300" already fails the byte parse.
                    if (!Byte.TryParse(contextValues[POLICY_VALUE_INDEX], out policyValue) || !Enum.IsDefined(typeof(SecurityPolicy), policyValue))
                    {
                        throw new DevicesSecurityContextsException("Error parsing config file - Policy is not valid");
                    }

                    var policy = (SecurityPolicy)policyValue;
                    // An empty password field yields null rather than an empty array.
                    var password = String.IsNullOrEmpty(contextValues[PASSWORD_VALUE_INDEX]) ? 
                        null : ReadableByteConverter.StringToByteArray(contextValues[PASSWORD_VALUE_INDEX]);

                    List<SecurityKey> keys = new List<SecurityKey>();
                    // A context with no '|' segments gets an empty key list.
                    for (var j = 1; j < contextParts.Length; j++)
                    {
                        // Here empty entries are removed, so a stray ';' does not shift the value
                        // positions.
                        var keysValues = contextParts[j].Split(new[] { VALUES_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);

                        if (ignoreObjectsLogicalNames)
                        {
                            // When logical names are ignored, the instance id may be omitted,
                            // giving two values; a third value is still accepted but discarded.
                            if (keysValues.Length != KEY_VALUES_COUNT && keysValues.Length != KEY_VALUES_COUNT - 1)
                            {
                                throw new DevicesSecurityContextsException("Error parsing config file - keys format is not valid");
                            }
                        }
                        else if (keysValues.Length != KEY_VALUES_COUNT)
                        {
                            throw new DevicesSecurityContextsException("Error parsing config file - keys format is not valid");
                        }
                        
                        byte keyIdValue;
                        if (!Byte.TryParse(keysValues[KEY_ID_VALUE_INDEX], out keyIdValue) || !Enum.IsDefined(typeof(KeyId), keyIdValue))
                        {
                            throw new DevicesSecurityContextsException("Error parsing config file - KeyId is not valid");
                        }

                        // Compared as bytes, so each KeyId may appear only once within a context.
                        if (keys.Any(securityKey => (byte) securityKey.KeyId == keyIdValue))
                        {
                            throw new DevicesSecurityContextsException("Error in config file - duplicate KeyId found");
                        }

                        var key = ReadableByteConverter.StringToByteArray(keysValues[KEY_VALUE_INDEX]);

                        // Reached only in strict mode, where the length check above guarantees
                        // that index 2 exists.
                        if (!ignoreObjectsLogicalNames && !CheckInstanceId(keysValues[FRAME_COUNTER_INSTANCE_ID_INDEX]))
                        {
                            throw new DevicesSecurityContextsException(
                                "Error parsing config file - FrameCounterInstanceId is not valid");
                        }
                        
                        keys.Add(new SecurityKey((KeyId) keyIdValue, key, 
                            ignoreObjectsLogicalNames ? null : keysValues[FRAME_COUNTER_INSTANCE_ID_INDEX]));
                    }

                    // When logical names are ignored, the LN fields were read and counted but are
                    // stored as null.
                    clientContexts.Add(new ClientContext(
                        ignoreObjectsLogicalNames ? null : contextValues[ASSOCIATION_OBJECT_LN_VALUE_INDEX], 
                        ignoreObjectsLogicalNames ? null : contextValues[KEYS_OBJECT_LN_VALUE_INDEX], 
                        clientId, level, policy, password, keys));
                }

                // A meter is added only after all its contexts parse successfully.
                contexts.Add(parts[METER_ID_PART_INDEX], clientContexts);
            }

            // A file with only blank and comment lines is rejected rather than returning an empty
            // dictionary.
            if (contexts.Count == 0)
            {
                throw new DevicesSecurityContextsException("Config file is empty");
            }

            return contexts;
        }

        #endregion

        #region private static methods

        /// <summary>
        /// The first three characters are not constrained. The rest must parse as a ulong:
        /// "ABC1234" passes because "1234" parses, while "ABCD1234" fails because "D1234" does not.
        /// </summary>
        private static bool CheckLogicalDeviceName(string ldn)
        {
            ulong ldnValue;
            return !String.IsNullOrEmpty(ldn) && ldn.Length >= LDN_MIN_LENGTH && ldn.Length <= LDN_MAX_LENGTH && 
                ulong.TryParse(ldn.Substring(LDN_MIN_LENGTH - 1), out ldnValue);
        }

        /// <summary>
        /// AllowHexSpecifier takes hex digits without a 0x prefix; e.g. "00112233AABB" passes,
        /// "0x112233AABB" fails the parse, and an 11-character string fails on length.
        /// </summary>
        private static bool CheckInstanceId(string instanceId)
        {
            ulong instanceIdValue;
            return !String.IsNullOrEmpty(instanceId) && instanceId.Length == INSTANCE_ID_LENGTH && 
                ulong.TryParse(instanceId, NumberStyles.AllowHexSpecifier, 
                CultureInfo.InvariantCulture, out instanceIdValue);
        }

        #endregion
    }
}
