/*
 * Defines the feedback messages: the RPCFeedback record and the create, list, delete, update and
 * reply requests with their responses. Every request derives from RPCFeedbackBaseRequest, which
 * packs a session, ticker and user after the device base fields. Each subclass then appends its
 * own fields in a matching Pack and UnPack order. HasError validates in layers: each override
 * calls the base first and returns its error at once, then adds BadRequest through AddError for
 * its own checks. So any request that reaches a subclass check has already passed the ticker
 * check.
 */
using Newtonsoft.Json;

namespace telvelio.shared.RPC
{
	internal class RPCFeedback : IPackable
	{
		public long FeedbackId;
		public long TickerId;
		public long DeviceId;
		public long UserId;
		public string Message;
		public long MessageTimestamp;
		public string UserName;
		public string Reply;
		public long ReplyTimestamp;
		public bool Visible;

		public RPCFeedback ()
		{
		}

		public void Pack(PackWriter writer)
		{
			// The field order here is the wire layout, and UnPack reads the same ten fields in the
			// same order.
			writer.Write(FeedbackId);
			writer.Write(TickerId);
			writer.Write(DeviceId);
			writer.Write(UserId);
			writer.Write(Message);
			writer.Write(MessageTimestamp);
			writer.Write(UserName);
			writer.Write (Reply);
			writer.Write (ReplyTimestamp);
			writer.Write (Visible);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read (out FeedbackId);
			reader.Read (out TickerId);
			reader.Read (out DeviceId);
			reader.Read (out UserId);
			reader.Read (out Message);
			reader.Read (out MessageTimestamp);
			reader.Read (out UserName);
			reader.Read (out Reply);
			reader.Read (out ReplyTimestamp);
			reader.Read (out Visible);
		}


	}

	internal class RPCFeedbackBaseRequest : RPCDeviceRequestBase
	{
		public RPCSession Session;
		public long TickerId;
		public long UserId;

		public RPCFeedbackBaseRequest(string path) : base(path)
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack (writer);
			// Session is packed after the device base fields and before TickerId and UserId, so
			// each subclass's own fields follow these three.
			writer.WriteEx (Session);
			writer.Write(TickerId);
			writer.Write(UserId);

		}

	public override void UnPack(PackReader reader)
		{
			base.UnPack (reader);
			reader.Read (out Session);
			reader.Read (out TickerId);
			reader.Read (out UserId);
		}



		public override RPCError HasError()
		{
			// Errors from the base take priority and are returned before the ticker check runs.
			RPCError error = base.HasError ();

			if (error != null) 
			{
				return error;
			}

			// Only zero is rejected, so any nonzero TickerId, including a negative one, passes
			// this check.
			if (TickerId == 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			return error;

		}
	}

	internal class RPCFeedbackCreateRequest : RPCFeedbackBaseRequest
	{
		public string Name;
		public string Message;

		public RPCFeedbackCreateRequest() : base("feedback/create")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack (writer);
			writer.Write (Name);
			writer.Write (Message);
			 
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack (reader);
			reader.Read (out Name);
			reader.Read (out Message);
		}


		public override RPCError HasError()
		{
			RPCError error = base.HasError ();

			if (error != null) 
			{
				return error;
			}

			// Message needs a non-whitespace character, but Name only needs to be non-empty, so a
			// name made of spaces passes.
			if (string.IsNullOrWhiteSpace(Message) || string.IsNullOrEmpty(Name)) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			return error;

		}

	}

	internal class RPCFeedbackCreateResponse : RPCResponse<RPCFeedback>
	{
		public RPCFeedbackCreateResponse() 
		{
			
		}
	}

	internal class RPCFeedbackListRequest : RPCFeedbackBaseRequest
	{
		/// <summary>
		/// Defaults to long.MaxValue, which is the value packed when the caller sets no upper
		/// feedback id.
		/// </summary>
		public long LastFeedbackId = long.MaxValue;

		public RPCFeedbackListRequest() : base("feedback/list")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(LastFeedbackId);

		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read (out LastFeedbackId);


		}

		public override RPCError HasError()
		{
			RPCError error = base.HasError ();

			if (error != null) 
			{
				return error;
			}

			// UserId is checked only when a session is present; without a session any UserId
			// passes.
			if (Session != null && UserId <= 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			return error;

		}

	}

	internal class RPCFeedbackListResponse : RPCListResponse<RPCFeedback> 
	{
		public RPCFeedbackListResponse() 
		{
			
		}
	}

	internal class RPCFeedbackDeleteRequest : RPCFeedbackBaseRequest
	{
		public long FeedbackId;

		public RPCFeedbackDeleteRequest() : base("feedback/delete")
		{
		}

		/// <summary>
		/// Needs a session, a positive UserId and a positive FeedbackId; any failure gives
		/// BadRequest.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = base.HasError ();

			if (error != null) 
			{
				return error;
			}

			if (Session == null || UserId <= 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			// Both checks run even when the first fails, so AddError may be called twice on the
			// same error.
			if (FeedbackId <= 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			return error;

		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write (FeedbackId);

		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read (out FeedbackId);


		}
	}

	/// <summary>
	/// Delete answers with a plain bool response, while create, update and reply return the full
	/// RPCFeedback.
	/// </summary>
	internal class RPCFeedbackDeleteResponse : RPCBoolResponse
	{
		public RPCFeedbackDeleteResponse() 
		{
			
		}
	}

	internal class RPCFeedbackUpdateRequest : RPCFeedbackBaseRequest
	{
		public long FeedbackId;
		public string Message;

		public RPCFeedbackUpdateRequest() : base("feedback/update")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack (writer);
			writer.Write (FeedbackId);
			writer.Write (Message);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack (reader);
			reader.Read (out FeedbackId);
			reader.Read (out Message);
		}


		public override RPCError HasError()
		{
			RPCError error = base.HasError ();

			if (error != null) 
			{
				return error;
			}

			// Unlike delete and reply, update does not require a session or a positive UserId
			// here. It checks only the id and the message.
			if (FeedbackId <= 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			if (string.IsNullOrWhiteSpace (Message)) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			return error;

		}
	}

	internal class RPCFeedbackUpdateResponse : RPCResponse<RPCFeedback>
	{
		public RPCFeedbackUpdateResponse() 
		{
			
		}
	}

	internal class RPCFeedbackReplyRequest : RPCFeedbackBaseRequest
	{
		public long FeedbackId;
		public string Reply;
		/// <summary>
		/// Defaults to true, so a reply is packed as visible unless the caller clears it.
		/// </summary>
		public bool Visible = true;

		public RPCFeedbackReplyRequest() : base("feedback/reply")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack (writer);
			writer.Write (FeedbackId);
			writer.Write (Reply);
			writer.Write (Visible);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack (reader);
			reader.Read (out FeedbackId);
			reader.Read (out Reply);
			reader.Read (out Visible);
		}


		/// <summary>
		/// A reply needs a session, a positive UserId, a positive FeedbackId and non-whitespace
		/// text; any failure gives BadRequest.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = base.HasError ();

			if (error != null) 
			{
				return error;
			}

			if (Session == null || UserId <= 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			if (FeedbackId <= 0) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			if (string.IsNullOrWhiteSpace (Reply)) 
			{
				RPCError.AddError (ref error, "BadRequest", string.Empty);
			}

			return error;

		}
	}

	internal class RPCFeedbackReplyResponse : RPCResponse<RPCFeedback>
	{
		public RPCFeedbackReplyResponse() 
		{
			
		}
	}
}
