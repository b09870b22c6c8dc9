using System;

namespace ZENTEFEN.PDM
{
    /// <summary>
    /// Copies instance fields to and from SerializationInfo by reflection, using each field's name
    /// as the key.
    /// </summary>
    public static class ESerializationHelper
    {
        public static void FillInfo(System.Runtime.Serialization.SerializationInfo info, object obj)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty;

            Type t = obj.GetType();

            // GetMembers does not return private fields declared in base classes. [NonSerialized]
            // is not checked, so every field found is written.
            System.Reflection.MemberInfo[] members = t.GetMembers(flags);
            foreach(System.Reflection.MemberInfo member in members)
            {
                switch(member.MemberType)
                {
                    case System.Reflection.MemberTypes.Field:
                        System.Reflection.FieldInfo field = member as System.Reflection.FieldInfo;
                        // AddValue throws if two fields share a name.
                        info.AddValue(field.Name, field.GetValue(obj));
                        break;
                }
            }
        }

        public static void ReadFromInfo(System.Runtime.Serialization.SerializationInfo info, object obj, params ERenameInfo[] renameInfo)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty;

            Type t = obj.GetType();

            System.Reflection.MemberInfo[] members = t.GetMembers(flags);
            foreach(System.Reflection.MemberInfo member in members)
            {
                switch(member.MemberType)
                {
                    case System.Reflection.MemberTypes.Field:
                        System.Reflection.FieldInfo field = member as System.Reflection.FieldInfo;
                        // A rename entry is matched on the field's current name. The value is read
                        // under newName first, and under oldName only when that lookup throws
                        // SerializationException.
                        ERenameInfo rinfo = GetRenameInfo(renameInfo, field.Name);
                        if(rinfo != null)
                        {
                            try
                            {
                                field.SetValue(obj, info.GetValue(rinfo.newName, field.FieldType));
                            }
                            catch (System.Runtime.Serialization.SerializationException)
                            {
                                try
                                {
                                    field.SetValue(obj, info.GetValue(rinfo.oldName, field.FieldType));
                                }
                                catch (Exception)
                                {
                                }
                            }
                            catch (InvalidCastException ex)
                            {
                                // The type reported as "got" is that of the field's current value,
                                // not the stored one.
                                object val = field.GetValue(obj);
                                string got = (val == null ? "NULL" : val.GetType().ToString());
                                System.Windows.Forms.MessageBox.Show(string.Format("ESerializationHelper.ReadFromInfo: InvalidCastException({0}) when getting field {1} from class {2}\n" +
                                    "field-type expected: {3}, got: {4}\n, Field is ignored.", ex.Message, field.Name, t.ToString(), field.FieldType.ToString(), got));
                                // Leaves only the switch; the loop goes on with the next member.
                                break;
                            }
                        }
                        else
                        {
                            try
                            {
                                // A field that is absent from info or has a mismatched type keeps
                                // its current value, and no error is shown.
                                field.SetValue(obj, info.GetValue(field.Name, field.FieldType));
                            }
                            catch (Exception)
                            {
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose newName equals the field name. Returns null when
        /// renameInfo is null or nothing matches.
        /// </summary>
        static ERenameInfo GetRenameInfo(ERenameInfo[] renameInfo, string newName)
        {
            if(renameInfo == null) return null;
            foreach(var item in renameInfo)
            {
                if(item.newName == newName)
                    return item;
            }
            return null;
        }
    }
}
