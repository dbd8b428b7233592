using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LanriTo
{
	/// <summary>
	/// Lets BinaryFormatter build only this assembly's types, lists of them, strings and primitives, so a
	/// packet or a save file that names any other type is refused before anything of it is built.
	/// </summary>
	public sealed class OwnTypesBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type t = Type.GetType(typeName + ", " + assemblyName);
			if (t == null || !allowed(t))
				throw new SerializationException("Type not allowed: " + typeName);
			return t;
		}

		static bool allowed(Type t)
		{
			if (t.IsArray)
				return allowed(t.GetElementType());
			if (t.IsGenericType && !t.GetGenericArguments().All(allowed))
				return false;
			Type d = t.IsGenericType ? t.GetGenericTypeDefinition() : t;
			return d.Assembly == typeof(OwnTypesBinder).Assembly || d.IsPrimitive || d == typeof(string) || d == typeof(List<>);
		}
	}
}
