/*
 * Mirrors the reader contracts for output: a provider picks a writer by file extension or by
 * accept and content-type headers, or offers a default writer. Each writer serializes an object to
 * text.
 */
using System.IO;
using System.Text;

namespace JsonFx.Json
{
	public interface IDataWriterProvider
	{
		IDataWriter DefaultDataWriter
		{
			get;
		}

		IDataWriter Find(string extension);

		IDataWriter Find(string acceptHeader, string contentTypeHeader);
	}
	
	public interface IDataWriter
	{
		// http://en.wikipedia.org/wiki/Internet_media_type
		Encoding ContentEncoding
		{
			get;
		}
		
		string ContentType
		{
			get;
		}
		
		string FileExtension
		{
			get;
		}
		
		void Serialize(TextWriter output, object data);
	}
}
