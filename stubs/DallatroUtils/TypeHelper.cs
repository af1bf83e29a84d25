// Stand-in for the maker's utility library, written from its callers in src/.
using System;

namespace DallatroUtils
{
    /// <summary>
    /// Turns a raw SQLite value into the type of the property it is read into.
    /// </summary>
    public class TypeHelper
    {
        public object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
            {
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, Convert.ToInt64(value));
            }
            return Convert.ChangeType(value, target);
        }
    }
}
