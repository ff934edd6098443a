/*
 * Converts policy items between their stored ItemType form and the external string shown to
 * callers, with one attribute subclass per value kind. Each attribute records the group, item
 * name, and internal and external type names. ToInternal builds a new ItemType from the caller's
 * id and the attribute's name and type, while ToExternal reads its Data string. Either direction
 * returns null when the input does not parse.
 */
namespace Brivovik.WMI.Provider.Policies.WgClient
{
    using NorteNor.Management.Policies.Schemas.v2;

    [System.AttributeUsage(System.AttributeTargets.Property)]
    internal abstract class MapAttribute : System.Attribute
    {
        public string Group;
        public string Name;
        public string InternalType;
        public string ExternalType;

        public MapAttribute(string group, string name, string internalType, string externalType)
        {
            this.Group = group;
            this.Name = name;
            this.InternalType = internalType;
            this.ExternalType = externalType;
        }

        public abstract string ToExternal(ItemType internalValue);

        public abstract ItemType ToInternal(string id, string externalValue);
    }

    internal class MapBooleanAttribute : MapAttribute
    {
        public MapBooleanAttribute(string name)
            : base("Domains", name, "boolean", "Boolean")
        {
        }

        /// <summary>
        /// Data must parse as a bool, so "true" comes back as "True"; a null item or any other text
        /// gives null.
        /// </summary>
        public override string ToExternal(ItemType internalValue)
        {
            bool value;
            if (internalValue == null || !bool.TryParse(internalValue.Data, out value))
                return null;
            return value.ToString();
        }

        public override ItemType ToInternal(string id, string externalValue)
        {
            bool value;
            if (!bool.TryParse(externalValue, out value))
                return null;

            return new NorteNor.Management.Policies.Schemas.v2.ItemType { Id = id, Name = Name, Type = InternalType, Data = value ? "true" : "false" };
        }
    }

    internal class MapRegBoolAttribute : MapAttribute
    {
        public MapRegBoolAttribute(string name)
            : base("Policies", name, "REG_DWORD", "Boolean")
        {
        }

        /// <summary>
        /// Data is read as a decimal unsigned number, and any nonzero value is true: "0" gives
        /// "False" and "2" gives "True".
        /// </summary>
        public override string ToExternal(ItemType internalValue)
        {
            uint value;
            if (internalValue == null || !uint.TryParse(internalValue.Data, out value))
                return null;
            return (value != 0).ToString();
        }

        /// <summary>
        /// Accepts either a bool or an unsigned number and stores 1 or 0: "true" and "5" both give
        /// Data "1", while "abc" gives null.
        /// </summary>
        public override ItemType ToInternal(string id, string externalValue)
        {
            bool value;
            if (!bool.TryParse(externalValue, out value))
            {
                uint uvalue;
                if (!uint.TryParse(externalValue, out uvalue))
                    return null;

                return new NorteNor.Management.Policies.Schemas.v2.ItemType { Id = id, Name = Name, Type = InternalType, Data = (uvalue != 0 ? "1" : "0") };
            }
            return new NorteNor.Management.Policies.Schemas.v2.ItemType { Id = id, Name = Name, Type = InternalType, Data = value ? "1" : "0" };
        }
    }

    internal class MapRegUIntAttribute : MapAttribute
    {
        public MapRegUIntAttribute(string name)
            : base("Policies", name, "REG_DWORD", "UInt32")
        {
        }

        public override string ToExternal(ItemType internalValue)
        {
            uint value;
            // Data is stored as hex without a prefix, so "FF" reads as 255. AllowHexSpecifier
            // rejects a "0x" prefix, which yields null.
            if (internalValue == null || !uint.TryParse(internalValue.Data, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out value))
                return null;
            return value.ToString();
        }

        public override ItemType ToInternal(string id, string externalValue)
        {
            uint value;
            // External input is decimal and is written back as uppercase hex, so "255" becomes
            // Data "FF".
            if (!uint.TryParse(externalValue, out value))
                return null;

            return new NorteNor.Management.Policies.Schemas.v2.ItemType { Id = id, Name = Name, Type = InternalType, Data = string.Format("{0:X}", value) };
        }
    }
}
