/*
 * Generic XML file serialization helpers for type T. Because the fields are static in a generic
 * class, each T gets its own XmlSerializer, built once, and its own lock object. All three methods
 * take that lock, so calls for the same T never overlap. The ref-string overloads return errors in
 * strError, while the Encoding overload rethrows them.
 */
using System;
using System.Linq;
using System.Text;

using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Elnovex.NXDL.NXAnnotation.NIO
{
	static class XMLSerializerEx<T>
	{
		/// <summary>
		/// Building an XmlSerializer is costly, so one instance per T is created once and reused by
		/// every call.
		/// </summary>
		static readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
		static object xmlSerializerLock = new object();

		public static T DeserializeFromFile(string _strXmlFile, ref string strError)
		{
			// Argument problems throw, while I/O and parse errors are returned through strError
			// with default(T).
			if (string.IsNullOrEmpty(_strXmlFile))
				throw new ArgumentNullException();

			if (!System.IO.File.Exists(_strXmlFile))
				throw new FileNotFoundException();

			try
			{
				System.Threading.Monitor.Enter(xmlSerializerLock);
				T objTmp = default(T);

				FileStream fsStream = null;
				TextReader trTextReader = null;

				// Read from file
				fsStream = new FileStream(_strXmlFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
				if (fsStream != null)
				{
					// Encoding.Default is only a fallback, because the detect flag lets a byte
					// order mark in the file choose the encoding.
					trTextReader = new StreamReader(fsStream, System.Text.Encoding.Default, true);
					if (trTextReader != null)
						objTmp = (T)xmlSerializer.Deserialize(trTextReader);
				}
				return objTmp;
			}
			catch (Exception ex)
			{
				strError = ex.Message;
				return default(T);
			}
			finally
			{
				System.Threading.Monitor.Exit(xmlSerializerLock);
			}
		}

		public static void SerializeToFile(String _strXmlFile, T _objXml, ref string strError)
		{
			if (String.IsNullOrEmpty(_strXmlFile))
				throw new ArgumentNullException();

			if (_objXml == null)
				new ArgumentNullException();

			try
			{
				System.Threading.Monitor.Enter(xmlSerializerLock);
				// Writes indented UTF-16 (Encoding.Unicode); the using block closes the file
				// before the lock is released in finally.
				using (XmlTextWriter xtTextWriter = new XmlTextWriter(_strXmlFile, System.Text.Encoding.Unicode))
				{
					xtTextWriter.Formatting = Formatting.Indented;
					xmlSerializer.Serialize(xtTextWriter, _objXml);
				}
			}
			catch (Exception ex)
			{
				// No result is returned here, so callers must check strError, which is left
				// unchanged on success.
				strError = ex.Message;
			}
			finally
			{
				System.Threading.Monitor.Exit(xmlSerializerLock);
			}
		}

		public static void SerializeToFile(String _strXmlFile, T _objXml, System.Text.Encoding _encoding)
		{
			if (String.IsNullOrEmpty(_strXmlFile))
				throw new ArgumentNullException();

			if (_objXml == null)
				new ArgumentNullException();

			try
			{
				System.Threading.Monitor.Enter(xmlSerializerLock);
				using (XmlTextWriter xtTextWriter = new XmlTextWriter(_strXmlFile, _encoding))
				{
					xtTextWriter.Formatting = Formatting.Indented;
					xmlSerializer.Serialize(xtTextWriter, _objXml);
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				System.Threading.Monitor.Exit(xmlSerializerLock);
			}
		}

	}
}
