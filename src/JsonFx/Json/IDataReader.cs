/*
 * Reader contracts for the JSON library: a provider picks a reader from a content-type header, and
 * each reader turns text into an object of the requested type.
 */
using System;
using System.IO;

namespace JsonFx.Json
{
	public interface IDataReaderProvider
	{
		IDataReader Find(string contentTypeHeader);
	}
	
	public interface IDataReader
	{
		// http://en.wikipedia.org/wiki/Internet_media_type
		string ContentType
		{
			get;
		}
		
		object Deserialize(TextReader input, Type data);
	}
}
