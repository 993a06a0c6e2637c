/*
 * Configures Unity components from tree data. A tree item's id names a component type to reuse or
 * add on a GameObject. Each non-attribute child item names a public field or property whose value
 * is set from the child's value. Fields are tried first, and properties only when no field
 * matches. The value is read as bool, string, float or int according to the member's type code,
 * and other types go through a generic Value.GetValue call.
 */
using System.Reflection;
using UnityEngine;

// class adds script based on info contained within a treeItem

namespace TorroNor
{
	public class TreeItemToMono : TreeItem
	{
		#region CreateMonoBehaviorOnObjectFromTreeItem
		public static void createMonoBehaviorOnObjectFromTreeItem(GameObject objectToAddScriptTo, TreeItem scriptInfo)
		{
			createMonoBehaviorOnObjectFromTreeItem(objectToAddScriptTo, scriptInfo, false);
		}

		/// <summary>
		/// With ifAlreadyExistsDoDuplicate false, an existing component of that name is reused;
		/// with true, another is always added. A null result from AddComponent logs a warning and
		/// sets nothing.
		/// </summary>
		public static void createMonoBehaviorOnObjectFromTreeItem(GameObject objectToAddScriptTo, TreeItem scriptInfo, bool ifAlreadyExistsDoDuplicate)
		{
			Component script = ifAlreadyExistsDoDuplicate ? null : objectToAddScriptTo.GetComponent(scriptInfo.getId());
			if (script == null)
			{
				script = objectToAddScriptTo.AddComponent(scriptInfo.getId());
				if (script == null)
				{
					Debug.LogWarning("MonoBehavior script [" + scriptInfo.getId() + "] does not exist in namespace.");
					return;//don't bother looping over all the properties trying to 
					// set modifiable values on a non-existant mono script
				}
			}
			foreach (TreeItem propertyInfoTreeItem in scriptInfo.items)
			{
				//check if it exists as a field first
				if (!propertyInfoTreeItem.isAttribute && !setFieldOn(script, propertyInfoTreeItem, scriptInfo.getId()))
				{
					setPropertyOn(script, propertyInfoTreeItem, scriptInfo.getId());
				}
			}
		}

		/// <summary>
		/// Returns false when no public property has the id or when its value cannot be read; the
		/// caller ignores the result.
		/// </summary>
		private static bool setPropertyOn(Component script, TreeItem propertyInfoTreeItem, string scriptId)
		{
			PropertyInfo myPropertyInfo = script.GetType().GetProperty(propertyInfoTreeItem.getId());
			if (myPropertyInfo == null)
			{
				Debug.Log("Property [" + propertyInfoTreeItem.getId() + "] not found on MonoBehavior script [" + scriptId + "]");
				return false;
			}
			System.Type type = null;
			try
			{
				// The value read is discarded; the call only serves as a check before the type is
				// taken.
				myPropertyInfo.GetValue(script, null); // throws for an indexed property
				type = myPropertyInfo.PropertyType;
			}
			catch (System.SystemException e)
			{
				Debug.Log(e.Message + ": Indexed properties are currently not supported.");
				return false;
			}
			switch (System.Type.GetTypeCode(type))
			{
				case System.TypeCode.Boolean:
					myPropertyInfo.SetValue(script, propertyInfoTreeItem.Value.Bool, null);
					Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				// ChangeType to char needs a one-character string; other lengths throw.
				case System.TypeCode.String:
				case System.TypeCode.Char:
					myPropertyInfo.SetValue(script, System.Convert.ChangeType(propertyInfoTreeItem.Value.String, type), null);
					Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				case System.TypeCode.Single:
				case System.TypeCode.Double:
				case System.TypeCode.Decimal:
					// Value.Float is converted to the member's exact type, such as double or
					// decimal.
					myPropertyInfo.SetValue(script, System.Convert.ChangeType(propertyInfoTreeItem.Value.Float, type), null);
					Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				case System.TypeCode.SByte:
				case System.TypeCode.Byte:
				case System.TypeCode.Int16:
				case System.TypeCode.UInt16:
				case System.TypeCode.Int32:
				case System.TypeCode.UInt32:
					// An Int outside the target's range, for example -1 to Byte, makes ChangeType
					// throw OverflowException.
					myPropertyInfo.SetValue(script, System.Convert.ChangeType(propertyInfoTreeItem.Value.Int, type), null);
					Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				// Reached for TypeCode.Object and unlisted codes, for example Vector3, Int64 or
				// DateTime members.
				default:
					//find value type's generic GetValue method
					var method = typeof(Value).GetMethod("GetValue");
					//we only want the follow overload:
					// public T GetValue<T>()
					//convert it to a Value.GetValue of type x
					var meth = method.MakeGenericMethod(new System.Type[1] { type });
					//execute converted method with type deduced from the mono script
					myPropertyInfo.SetValue(script, meth.Invoke(propertyInfoTreeItem.Value, null), null);
					Debug.Log("Field [" + propertyInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
			}
		}

		/// <summary>
		/// Mirrors setPropertyOn for public fields. It returns false only when no field has the id,
		/// which lets the caller try a property. Otherwise each branch sets the field and returns
		/// true.
		/// </summary>
		private static bool setFieldOn(Component script, TreeItem fieldInfoTreeItem, string scriptId)
		{
			FieldInfo myFieldInfo = script.GetType().GetField(fieldInfoTreeItem.getId());
			if (myFieldInfo == null)
			{
				Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] not found on MonoBehavior script [" + scriptId + "]");
				return false;
			}
			System.Type type = myFieldInfo.FieldType;
			switch (System.Type.GetTypeCode(type))
			{
				case System.TypeCode.Boolean:
					myFieldInfo.SetValue(script, fieldInfoTreeItem.Value.Bool);
					Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				case System.TypeCode.String:
				case System.TypeCode.Char:
					myFieldInfo.SetValue(script, System.Convert.ChangeType(fieldInfoTreeItem.Value.String, type));
					Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				case System.TypeCode.Single:
				case System.TypeCode.Double:
				case System.TypeCode.Decimal:
					myFieldInfo.SetValue(script, System.Convert.ChangeType(fieldInfoTreeItem.Value.Float, type));
					Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				case System.TypeCode.SByte:
				case System.TypeCode.Byte:
				case System.TypeCode.Int16:
				case System.TypeCode.UInt16:
				case System.TypeCode.Int32:
				case System.TypeCode.UInt32:
					myFieldInfo.SetValue(script, System.Convert.ChangeType(fieldInfoTreeItem.Value.Int, type));
					Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
				default:
					//find value type's generic GetValue method
					var method = typeof(Value).GetMethod("GetValue");
					//we only want the follow overload:
					// public T GetValue<T>()
					//convert it to a Value.GetValue of type x
					var meth = method.MakeGenericMethod(new System.Type[1] { type });
					//execute converted method with type deduced from the mono script
					myFieldInfo.SetValue(script, meth.Invoke(fieldInfoTreeItem.Value, null));
					Debug.Log("Field [" + fieldInfoTreeItem.getId() + "] was set on MonoBehavior script [" + scriptId + "]");
					return true;
			}
		}
		#endregion

	}
}
