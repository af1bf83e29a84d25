// Stand-in for the maker's utility library, written from its callers in src/.
// An entity is stamped through these public properties, where it has them:
//   Guid ModifiedByUserId, string ModifiedOnDeviceType, OperationTypeEnum LastOperation.
using System;
using System.Reflection;

namespace DallatroUtils
{
    /// <summary>
    /// Stamps on an entity who changed it, from which device type and how.
    /// </summary>
    public class BaseEntityHelper
    {
        public enum OperationTypeEnum { Insert, Update, Delete }

        public void SetBaseEntityValues<T>(T entity, OperationTypeEnum operation, Guid userId, string deviceType)
        {
            Set(entity, "ModifiedByUserId", userId);
            Set(entity, "ModifiedOnDeviceType", deviceType);
            Set(entity, "LastOperation", operation);
        }

        private static void Set(object entity, string name, object value)
        {
            PropertyInfo prop = entity.GetType().GetProperty(name);
            if (prop != null && prop.CanWrite && prop.PropertyType == value.GetType())
            {
                prop.SetValue(entity, value, null);
            }
        }
    }
}
