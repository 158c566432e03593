using System;
using System.IO;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
	/// <summary>
	/// RPC Request
	/// </summary>
	abstract class RPCRequest : IPackable
	{
		public readonly string Path;
		public long AnnoucementReceiver;
		public List<RPCFileInfo> Files;
		public RPCAttachment Attachment;

		/// <summary>
		/// get API Version
		/// </summary>
		public ushort ApiVersion { get; private set;}
		/// <summary>
		/// get App Version
		/// </summary>
		public ushort AppVersion { get; private set;}

		public RPCRequest (string path)
		{
			Path = path;
		}

		/// <summary>
		/// set FileInfo
		/// </summary>
		public void AddFileInfo(RPCFileInfo fileInfo)
		{
			// Files stays null until the first file is added.
			if (Files == null) {
				Files = new List<RPCFileInfo>();
			}

			Files.Add(fileInfo);
		}

		/// <summary>
		/// Called when [send].
		/// </summary>
		public virtual void OnSend()
		{
		}

		/// <summary>
		/// check Error
		/// </summary>
		public virtual RPCError HasError()
		{
			return null;
		}
		/// <summary>
		/// Pack up.
		/// </summary>
		public virtual void Pack (PackWriter writer)
		{
			// Field order must match UnPack: app version first, then the receiver only from pack
			// version 1, so version 0 data carries the version alone.
			writer.Write(RPCVersion.AppVersion);

			if (writer.PackVersion >= 1) {
				writer.Write(AnnoucementReceiver);
			}
		}

		/// <summary>
		/// unpack.
		/// </summary>
		public virtual void UnPack (PackReader reader)
		{
			// ApiVersion is the reader's format version, not a value read from the stream.
			ApiVersion = reader.PackVersion;
			AppVersion = reader.ReadUInt16();

			if (reader.PackVersion >= 1) {
				reader.Read(out AnnoucementReceiver);
			}
		}
	}
}
