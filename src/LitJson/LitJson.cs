/*
 * Declares shared types for the JSON library: a five-value Condition enum, a member descriptor
 * pairing a reflection MemberInfo with its Type and a field flag, and delegate signatures for
 * wrapper factories, importers and exporters.
 */
using System;
using System.Reflection;


namespace LitJson
{
	internal enum Condition {
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}

	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);


	internal struct PropertyMetadata {
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}



	#region ファクトリ相当

	public delegate IJsonWrapper WrapperFactory ();
	#endregion



	#region エクスポータ作る

    #region delegateを代替

	internal delegate void ExporterFunc(object obj, JsonWriter writer);
	public  delegate void ExporterFunc<T>(T obj, JsonWriter writer);

	#endregion
	#endregion



    #region インポータ相当

	internal delegate object ImporterFunc(object input);

	#endregion

}
