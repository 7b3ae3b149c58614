/*
 * Reflects over each type's [Data] fields once and caches them sorted by code, so SetData,
 * Save/Load and ToData/FromData all visit fields in the same order. Two recursive pairs apply the
 * same shape tests: Write/Read for the binary stream and ToValue/FromValue for the dictionary
 * form. Each handles scalars, dictionaries and lists, and passes nested objects back into
 * Save/Load or ToData/FromData. ResolveType picks a nested object's class on both sides of the
 * dictionary form, so ToValue leaves the class name out whenever FromValue would pick the same
 * class anyway. The field, action-class and event-id caches are static and shared, and each is
 * read and filled under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroVan.Actions;
using SelroVan.Events;
using SelroVan.GameData;

using Action = SelroVan.Actions.Action;

namespace SelroVan.Utils
{
	/// <summary>
	/// Works on the [Data] instance fields of an object, its own and inherited, public or not:
	/// SetData fills them from an import row by column name; Save/Load write them as binary in code
	/// order; ToData/FromData turn them into a dictionary keyed by code (the request and event
	/// parameters). In that dictionary enums are their underlying integers, arrays and lists are
	/// arrays, dictionaries are Dictionary&lt;object, object&gt; and objects are nested dictionaries.
	/// A nested object's class comes from the data itself: the EventId at code 254 for events, the
	/// action type at code 0 (through ActionFactory) for actions, else the declared type; only when
	/// that would be wrong is the class name added under KEY_TYPE.
	/// </summary>
	public static class Serializer
	{
		/// <summary>
		/// Code under which a nested object's assembly-qualified class name is stored when
		/// ResolveType would not arrive at its runtime class from the other codes.
		/// </summary>
		public const byte KEY_TYPE = 250;
		/// <summary>
		/// Code that ResolveType reads as an event's EventId to look up its class.
		/// </summary>
		private const byte KEY_EVENT_ID = 254;
		/// <summary>
		/// Code that ResolveType reads as an action's CardData.ActionType to find its class through
		/// ActionFactory.
		/// </summary>
		private const byte KEY_ACTION_TYPE = 0;

		/// <summary>
		/// Pairs a field with its attribute so attributes are read from metadata only once per
		/// type.
		/// </summary>
		private class Field
		{
			public FieldInfo info;
			public DataAttribute data;
		}

		/// <summary>
		/// Per-type field lists built by GetFields; a type with no [Data] fields is cached as an
		/// empty array.
		/// </summary>
		private static readonly Dictionary<Type, Field[]> _fields = new Dictionary<Type, Field[]>();
		/// <summary>
		/// The class ActionFactory produces for each action type, stored even when null so the
		/// factory is asked only once per type; its lock also guards _eventTypes.
		/// </summary>
		private static readonly Dictionary<CardData.ActionType, Type> _actionTypes = new Dictionary<CardData.ActionType, Type>();
		/// <summary>
		/// Built in full on the first event lookup and never rebuilt.
		/// </summary>
		private static Dictionary<EventId, Type> _eventTypes;

		public static void SetData(object obj, ValuesMap map)
		{
			foreach (var f in GetFields(obj.GetType()))
			{
				if (f.data.name == null)
					continue;
				object value;
				if (!map.TryGetValue(f.data.name, out value))
				{
					if (f.data.isOptional)
						continue;
					throw new Exception(obj.GetType().Name + ": no value for column '" + f.data.name + "'");
				}
				// FromValue converts the cell, so a cell "fire" fills an enum field with a member
				// named Fire, and numeric text is parsed with invariant culture.
				f.info.SetValue(obj, FromValue(f.info.FieldType, value));
			}
		}

		public static void Save(object obj, BinaryWriter writer)
		{
			// Only values are written, in code order, with no codes or names, so the stream reads
			// back only through Load on a type with the same [Data] field list. Adding, removing
			// or recoding a field changes the layout of saved data. Fields without a column name
			// are written as well.
			foreach (var f in GetFields(obj.GetType()))
				Write(writer, f.info.FieldType, f.info.GetValue(obj));
		}

		public static void Load(object obj, BinaryReader reader)
		{
			foreach (var f in GetFields(obj.GetType()))
				f.info.SetValue(obj, Read(reader, f.info.FieldType));
		}

		/// <summary>
		/// An optional field that is null is left out; a required one is sent as null.
		/// </summary>
		public static Dictionary<byte, object> ToData(object obj)
		{
			var data = new Dictionary<byte, object>();
			foreach (var f in GetFields(obj.GetType()))
			{
				var value = f.info.GetValue(obj);
				if (value == null && f.data.isOptional)
					continue;
				// Codes must be unique across a class and all its bases, since the second field
				// would otherwise overwrite the first under one key.
				if (data.ContainsKey(f.data.code))
					throw new Exception(obj.GetType().Name + ": [Data] code " + f.data.code + " is used twice");
				// The declared field type is passed along so ToValue can tell whether a nested
				// object's class must be named.
				data[f.data.code] = ToValue(f.info.FieldType, value);
			}
			return data;
		}

		/// <summary>
		/// Throws when a required field's code is absent.
		/// </summary>
		public static void FromData(IDictionary<byte, object> data, object target)
		{
			foreach (var f in GetFields(target.GetType()))
			{
				object value;
				if (!data.TryGetValue(f.data.code, out value))
				{
					// A missing optional code leaves the field at whatever its constructor or
					// initializer set.
					if (f.data.isOptional)
						continue;
					throw new Exception(target.GetType().Name + ": no value for [Data] code " + f.data.code + " (" + f.info.Name + ")");
				}
				// A present code with a null value gives a value-type field its default, such as 0
				// or false.
				f.info.SetValue(target, FromValue(f.info.FieldType, value));
			}
		}

		/// <summary>
		/// Turns a value of the ToData form back into an object of the given type, or of the concrete
		/// subclass that the data names.
		/// </summary>
		public static object DeserializeValue(Type type, object data)
		{
			return FromValue(type, data);
		}

		private static Field[] GetFields(Type type)
		{
			lock (_fields)
			{
				Field[] result;
				if (_fields.TryGetValue(type, out result))
					return result;
				var list = new List<Field>();
				// Walks from the type up to object with DeclaredOnly, because reflecting on a
				// derived type does not return its base classes' private fields; this way each
				// level's own fields are listed exactly once.
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (var info in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var data = (DataAttribute)Attribute.GetCustomAttribute(info, typeof(DataAttribute));
						if (data != null)
						{
							list.Add(new Field { info = info, data = data });
						}
					}
				}
				// OrderBy is stable, so fields sharing a code keep their derived-first order.
				result = list.OrderBy(f => f.data.code).ToArray();
				_fields[type] = result;
				return result;
			}
		}

		private static Type[] GenericArgs(Type type, Type definition)
		{
			// An IDictionary<,> or IList<T> type answers directly, and a concrete class answers
			// through the interface it implements: Dictionary<int, string> gives [int, string].
			// Returns null when neither applies.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
				return type.GetGenericArguments();
			var found = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
			return found == null ? null : found.GetGenericArguments();
		}

		private static Type[] DictionaryArgs(Type type)
		{
			// Non-generic dictionaries such as Hashtable fall back to object keys and values.
			return GenericArgs(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
		}

		private static Type ElementType(Type type)
		{
			return type.IsArray ? type.GetElementType() : (GenericArgs(type, typeof(IList<>)) ?? new[] { typeof(object) })[0];
		}

		private static bool IsList(Type type)
		{
			// Only arrays and IList<T> types count here, unlike the plain IList test in ToValue
			// and Write.
			return type.IsArray || GenericArgs(type, typeof(IList<>)) != null;
		}

		private static IList MakeList(Type type, object[] items)
		{
			// Arrays are made at the exact length and filled by index. Other list types need a
			// parameterless constructor and are filled by Add, so the items must already have the
			// element type.
			var list = type.IsArray ? Array.CreateInstance(type.GetElementType(), items.Length) : (IList)Activator.CreateInstance(type);
			for (int i = 0; i < items.Length; i++)
			{
				if (type.IsArray)
					list[i] = items[i];
				else
					list.Add(items[i]);
			}
			return list;
		}

		private static bool IsScalar(Type type)
		{
			// string and decimal are added because neither is a CLR primitive.
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
		}

		private static object ToValue(Type declared, object value)
		{
			if (value == null)
				return null;
			// Works from the runtime type, so a field declared as object still converts its actual
			// contents.
			var type = value.GetType();
			if (type.IsEnum)
				return Convert.ChangeType(value, Enum.GetUnderlyingType(type));
			if (IsScalar(type))
				return value;
			var dict = value as IDictionary;
			if (dict != null)
			{
				var args = DictionaryArgs(type);
				var result = new Dictionary<object, object>();
				foreach (DictionaryEntry e in dict)
					result[ToValue(args[0], e.Key)] = ToValue(args[1], e.Value);
				return result;
			}
			var list = value as IList;
			if (list != null)
			{
				var element = ElementType(type);
				// Scalar elements keep a typed array, with enums stored as their underlying type,
				// so an int-based enum array becomes int[]; all other elements go into object[].
				var itemType = !IsScalar(element) ? typeof(object) : element.IsEnum ? Enum.GetUnderlyingType(element) : element;
				var result = Array.CreateInstance(itemType, list.Count);
				for (int i = 0; i < list.Count; i++)
					result.SetValue(ToValue(element, list[i]), i);
				return result;
			}
			// ResolveType on the nested dictionary predicts what FromValue will create. If the
			// prediction differs, for example for an event subclass whose id maps to another
			// class, the class name is stored so the receiving side builds the right one.
			var data = ToData(value);
			if (ResolveType(declared, data) != type)
				data[KEY_TYPE] = type.AssemblyQualifiedName;
			return data;
		}

		private static object FromValue(Type type, object value)
		{
			// Null becomes the type's default: 0 or false for value types, null otherwise.
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
			if (IsScalar(type))
				return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			var args = GenericArgs(type, typeof(IDictionary<,>));
			if (args != null)
			{
				// The dictionary type needs a parameterless constructor; each key and value is
				// converted using the generic arguments.
				var result = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in (IDictionary)value)
					result[FromValue(args[0], e.Key)] = FromValue(args[1], e.Value);
				return result;
			}
			if (IsList(type))
			{
				var element = ElementType(type);
				return MakeList(type, ((IEnumerable)value).Cast<object>().Select(item => FromValue(element, item)).ToArray());
			}
			var data = value as IDictionary<byte, object>;
			if (data == null)
				return value;
			// New picks the class and may prepare the instance, and FromData then overwrites its
			// [Data] fields.
			var obj = New(type, data);
			FromData(data, obj);
			return obj;
		}

		private static Type ResolveType(Type declared, IDictionary<byte, object> data)
		{
			object key;
			// An explicit class name wins over both lookups; Type.GetType is told to throw, so a
			// name that cannot be resolved fails here.
			if (data.TryGetValue(KEY_TYPE, out key))
				return Type.GetType((string)key, true);
			Type type = null;
			if (typeof(AbstractEvent).IsAssignableFrom(declared) && data.TryGetValue(KEY_EVENT_ID, out key) && key != null)
				EventTypes().TryGetValue((EventId)Enum.ToObject(typeof(EventId), key), out type);
			else if (typeof(Action).IsAssignableFrom(declared))
				type = ActionClass(data);
			// A looked-up class is used only if it fits the declared type, so a mismatching id or
			// action type falls back to the declared class.
			return type != null && declared.IsAssignableFrom(type) ? type : declared;
		}

		private static object New(Type declared, IDictionary<byte, object> data)
		{
			var type = ResolveType(declared, data);
			// When the class came from the action type, the instance is built by ActionFactory,
			// which keeps whatever the factory sets up at creation. Otherwise the parameterless
			// constructor is called, private ones included.
			if (!data.ContainsKey(KEY_TYPE) && typeof(Action).IsAssignableFrom(type) && ActionClass(data) == type)
				return ActionFactory.Create(ActionTypeOf(data), null);
			return Activator.CreateInstance(type, true);
		}

		private static CardData.ActionType ActionTypeOf(IDictionary<byte, object> data)
		{
			// Enum.ToObject accepts whatever integral type the code arrived as.
			return (CardData.ActionType)Enum.ToObject(typeof(CardData.ActionType), data[KEY_ACTION_TYPE]);
		}

		private static Type ActionClass(IDictionary<byte, object> data)
		{
			object code;
			if (!data.TryGetValue(KEY_ACTION_TYPE, out code) || code == null)
				return null;
			var actionType = ActionTypeOf(data);
			lock (_actionTypes)
			{
				Type type;
				if (!_actionTypes.TryGetValue(actionType, out type))
				{
					// The first lookup for an action type creates one throwaway action just to
					// learn its class.
					var action = ActionFactory.Create(actionType, null);
					type = action == null ? null : action.GetType();
					_actionTypes[actionType] = type;
				}
				return type;
			}
		}

		private static Dictionary<EventId, Type> EventTypes()
		{
			lock (_actionTypes)
			{
				if (_eventTypes != null)
					return _eventTypes;
				var map = new Dictionary<EventId, Type>();
				foreach (var type in typeof(AbstractEvent).Assembly.GetTypes())
				{
					// Registers only concrete, non-generic AbstractEvent subclasses in
					// AbstractEvent's own assembly that have a public parameterless constructor;
					// each is instantiated once to read its id.
					if (type.IsAbstract || type.ContainsGenericParameters || type == typeof(AbstractEvent) || type == typeof(AbstractGameEvent)
						|| !typeof(AbstractEvent).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
					{
						continue;
					}
					var id = ((AbstractEvent)Activator.CreateInstance(type)).id;
					// When several classes report the same id, the first in GetTypes order keeps
					// it, and ToValue writes the class name for the others.
					if (!map.ContainsKey(id))
						map[id] = type;
				}
				return _eventTypes = map;
			}
		}

		/// <summary>
		/// A reference value starts with a bool (not null); an object then gives its class name, empty
		/// when it is the declared type.
		/// </summary>
		private static void Write(BinaryWriter writer, Type type, object value)
		{
			// Value types carry no flag; reference values, strings included, are preceded by a
			// bool saying they are not null.
			if (!type.IsValueType)
			{
				writer.Write(value != null);
				if (value == null)
					return;
			}
			// An enum's type code is that of its underlying type, so enums are written here as
			// their integer.
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: writer.Write((bool)value); return;
				case TypeCode.Byte: writer.Write((byte)value); return;
				case TypeCode.SByte: writer.Write((sbyte)value); return;
				case TypeCode.Int16: writer.Write((short)value); return;
				case TypeCode.UInt16: writer.Write((ushort)value); return;
				case TypeCode.Int32: writer.Write((int)value); return;
				case TypeCode.UInt32: writer.Write((uint)value); return;
				case TypeCode.Int64: writer.Write((long)value); return;
				case TypeCode.UInt64: writer.Write((ulong)value); return;
				case TypeCode.Single: writer.Write((float)value); return;
				case TypeCode.Double: writer.Write((double)value); return;
				case TypeCode.Decimal: writer.Write((decimal)value); return;
				case TypeCode.Char: writer.Write((char)value); return;
				case TypeCode.String: writer.Write((string)value); return;
			}
			var dict = value as IDictionary;
			if (dict != null)
			{
				var args = DictionaryArgs(type);
				// The count comes first, then each key and value, each with its own null flag when
				// its type is a reference type.
				writer.Write(dict.Count);
				foreach (DictionaryEntry e in dict)
				{
					Write(writer, args[0], e.Key);
					Write(writer, args[1], e.Value);
				}
				return;
			}
			var list = value as IList;
			if (list != null)
			{
				var element = ElementType(type);
				// Items are written as the element type, so an item of a subclass carries its
				// class name.
				writer.Write(list.Count);
				foreach (var item in list)
					Write(writer, element, item);
				return;
			}
			if (!type.IsValueType)
				writer.Write(value.GetType() == type ? "" : value.GetType().AssemblyQualifiedName);
			Save(value, writer);
		}

		private static object Read(BinaryReader reader, Type type)
		{
			// Mirrors Write: a reference type reads the null flag first.
			if (!type.IsValueType && !reader.ReadBoolean())
				return null;
			if (type.IsEnum)
				return Enum.ToObject(type, Read(reader, Enum.GetUnderlyingType(type)));
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return reader.ReadBoolean();
				case TypeCode.Byte: return reader.ReadByte();
				case TypeCode.SByte: return reader.ReadSByte();
				case TypeCode.Int16: return reader.ReadInt16();
				case TypeCode.UInt16: return reader.ReadUInt16();
				case TypeCode.Int32: return reader.ReadInt32();
				case TypeCode.UInt32: return reader.ReadUInt32();
				case TypeCode.Int64: return reader.ReadInt64();
				case TypeCode.UInt64: return reader.ReadUInt64();
				case TypeCode.Single: return reader.ReadSingle();
				case TypeCode.Double: return reader.ReadDouble();
				case TypeCode.Decimal: return reader.ReadDecimal();
				case TypeCode.Char: return reader.ReadChar();
				case TypeCode.String: return reader.ReadString();
			}
			var args = GenericArgs(type, typeof(IDictionary<,>));
			if (args != null)
			{
				var dict = (IDictionary)Activator.CreateInstance(type);
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var key = Read(reader, args[0]);
					dict[key] = Read(reader, args[1]);
				}
				return dict;
			}
			if (IsList(type))
			{
				var element = ElementType(type);
				var items = new object[reader.ReadInt32()];
				for (int i = 0; i < items.Length; i++)
					items[i] = Read(reader, element);
				return MakeList(type, items);
			}
			var name = type.IsValueType ? "" : reader.ReadString();
			// An empty name means the declared type; any other name must resolve, or Type.GetType
			// throws. Private parameterless constructors are allowed.
			var obj = Activator.CreateInstance(name.Length == 0 ? type : Type.GetType(name, true), true);
			Load(obj, reader);
			return obj;
		}
	}
}
