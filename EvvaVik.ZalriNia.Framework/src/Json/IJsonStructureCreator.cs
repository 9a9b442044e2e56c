/*
 * Reports a TypeCode and builds a JsonArray or an object from a bean.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Json {
	public interface IJsonStructureCreator {
		TypeCode UnderlyingTypeCode {
			get;
		}

		JsonArray CreateArray(object bean);
		object CreateObject(object bean);
	}
}
