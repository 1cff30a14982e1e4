/*
 * Turns serializable objects into Base64 text of BinaryFormatter output, either stored in
 * PlayerPrefs under a key (Save, Load) or returned as a string (Encode, Decode). Every read goes
 * through the shared formatter, whose binder decides which types the data may name.
 */
using UnityEngine;
using System.IO;
using System;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class PlayerPrefsSerializer
{
	public static BinaryFormatter bf = new BinaryFormatter { Binder = new SaveDataBinder() };

	// Only lets the game's own types and plain core types be read back from save data.
	private sealed class SaveDataBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			// A name that resolves to no type, any delegate type, or the delegate holder is
			// refused before the assembly checks run.
			if (type == null || typeof(Delegate).IsAssignableFrom(type) || typeName == "System.DelegateSerializationHolder")
				throw new SerializationException("Type not allowed in save data: " + typeName);
			if (type.Assembly == typeof(PlayerPrefsSerializer).Assembly)
				return type;
			// From the core library, only types in System, System.Collections and
			// System.Collections.Generic pass; other namespaces there fall through to the throw.
			if (type.Assembly == typeof(object).Assembly &&
			    (type.Namespace == "System" || type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic"))
				return type;
			throw new SerializationException("Type not allowed in save data: " + typeName);
		}
	}

	public static void Save(string prefKey, object serializableObject){
		MemoryStream memoryStream = new MemoryStream();
		bf.Serialize(memoryStream, serializableObject);
		string data =  Convert.ToBase64String(memoryStream.ToArray());
		PlayerPrefs.SetString(prefKey, data);
	}

	public static T Load<T>(string prefKey){
		// A missing key gives default(T); bad data here throws to the caller, unlike Decode, which
		// logs the error and returns default(T).
		if(PlayerPrefs.HasKey(prefKey)){
			string data = PlayerPrefs.GetString(prefKey);
			MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(data));
			T loadedObject = (T)bf.Deserialize(memoryStream);
			return loadedObject;
		}
		return default(T);
	}

	public static string Encode(object serializableObject){
		MemoryStream memoryStream = new MemoryStream();
		bf.Serialize(memoryStream, serializableObject);
		string data =  Convert.ToBase64String(memoryStream.ToArray());
		return data;
	}

	public static T Decode<T>(string serialized){
		MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(serialized));
		try
		{
			T loadedObject = (T)bf.Deserialize(memoryStream);
			return loadedObject;
		}catch(Exception e){
			Debug.Log("WIN: Invalid string for encoded save data! (Exception: "+e.Message+")");
		}
		return default(T);
	}
}
