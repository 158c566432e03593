/*
 * Models RPC responses. A base class carries an error dictionary and the current announcement id.
 * A subclass adds an optional status note, and a generic subclass holds a typed result. Small
 * result payloads and convenience responses for lists, longs and bools sit alongside these
 * classes. Packing goes base first: the error dictionary, then the announcement id when the pack
 * version is at least 1, then the status, and then the result only when Error is null. Unpacking
 * mirrors that order, so whether a result is read depends on the error dictionary that was just
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telvelio.shared.RPC
{
    internal abstract class IRPCResponse : IPackable
    {
        /// <summary>
        /// This value is packed only when the pack version is 1 or higher. Reading an older pack
        /// leaves it at 0.
        /// </summary>
        public long CurrentAnnoucementId;
        /// <summary>
        /// Null means no error. Any non-null dictionary counts for HasError, even an empty one.
        /// Keys are ErrorCode names, and values hold details such as a length limit.
        /// </summary>
        public Dictionary<string, string> Error;

        public abstract bool HasResult();

        /// <summary>
        /// A note the server adds to a result, shown to the user; null when there is none.
        /// </summary>
        public virtual RPCStatus GetStatus()
        {
            return null;
        }

        /// <summary>
        /// The fixed guess is 1024 unless a subclass overrides it. It does not look at the
        /// response's contents.
        /// </summary>
        public virtual int EstimatedSize()
        {
            return 1024;
        }

        /// <summary>
        /// Builds a response whose Result stays null, so HasResult is false. The response holds the
        /// error's own Codes dictionary, so later changes to error.Codes also show up in it.
        /// </summary>
        public static IRPCResponse WithError(RPCError error)
        {
            return new RPCResponse<StringResult>()
            {
                Error = error.Codes,
            };
        }

        public void SetError(RPCError error)
        {
            Error = error.Codes;
        }

        public bool HasErrorCode(string code)
        {
            if (Error == null)
                return false;
            return Error.ContainsKey(code);
        }

        public string GetErrorValue(string code, string def = "")
        {
            if (!HasErrorCode(code))
                return def;
            return Error[code];
        }

        public bool HasError()
        {
            return Error != null;
        }

        /// <summary>
        /// For example, if Error holds ConnectionError and NameInUse, both this method and
        /// HasConnectionError return true. If Error holds only ServerError, this method returns
        /// false.
        /// </summary>
        public bool HasNonConnectionErrors()
        {
            if (!HasError())
                return false;

            foreach (var pair in Error)
            {
                if (!ErrorCode.ConnectionErrors.Contains(pair.Key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An empty Error dictionary gives false here, although HasError returns true.
        /// </summary>
        public bool HasConnectionError()
        {
            if (!HasError())
                return false;

            foreach (var pair in Error)
            {
                if (ErrorCode.ConnectionErrors.Contains(pair.Key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These fields open every response pack. Subclasses call base first, so a reader finds the
        /// error dictionary before anything else.
        /// </summary>
        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Error, PackWriter.String, PackWriter.String);
            // This version gate must match the one in UnPack, or the reader falls out of step with
            // the writer.
            if (writer.PackVersion >= 1)
                writer.Write(CurrentAnnoucementId);
        }

        public virtual void UnPack(PackReader reader)
        {
            Error = reader.ReadDict(PackReader.String, PackReader.String, false);
            if(reader.PackVersion>=1)
                reader.Read(out CurrentAnnoucementId);
        }
    }

    /// <summary>
    /// The text of a server note, a translation key.
    /// </summary>
    internal class RPCStatus : IPackable
    {
        public string Text;

        public void Pack(PackWriter writer)
        {
            writer.Write(Text);
        }

        public void UnPack(PackReader reader)
        {
            Text = reader.ReadString();
        }
    }

    /// <summary>
    /// A response with a result of any type. StatusTime is set on arrival and is not packed; the
    /// status follows the header.
    /// </summary>
    internal abstract class RPCResponse : IRPCResponse
    {
        public DateTime StatusTime;
        public RPCStatus Status;

        /// <summary>
        /// Code that holds the non-generic type reaches the typed result through GetResult.
        /// RPCResponse&lt;R&gt; hides this name with its own field, so which Result you get depends
        /// on the static type in use.
        /// </summary>
        public object Result
        {
            get { return GetResult(); }
        }

        protected abstract object GetResult();

        public override RPCStatus GetStatus()
        {
            return Status;
        }

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            writer.WriteEx(Status);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            Status = reader.ReadObjectEx<RPCStatus>();
        }
    }

    internal class RPCResponse<R> : RPCResponse where R : IPackable, new()
    {
        public new R Result;

        public RPCResponse()
        { }

        public RPCResponse(R result)
        {
            Result = result;
        }

        /// <summary>
        /// Returns true whenever Result is set, even if the response also carries an error. For a
        /// value-type R it is always true.
        /// </summary>
        public override bool HasResult()
        {
            return Result != null;
        }

        protected override object GetResult()
        {
            return Result;
        }

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            // An error response carries no result bytes. The reader decides from the Error it
            // unpacked earlier, which is why base.UnPack must run first.
            if (!HasError())
                writer.WriteEx(Result);
        }
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            // Result stays null when a non-null Error was read.
            if (!HasError())
                Result = reader.ReadObjectEx<R>();
        }
    }

    internal class ListResult<T> : IPackable where T : IPackable, new()
    {
        public List<T> List;

        public ListResult()
        { }

        public ListResult(List<T> list)
        {
            List = list;
        }

        /// <summary>
        /// Returns 0 for a missing list instead of throwing.
        /// </summary>
        public int Count
        {
            get { return (List != null) ? List.Count : 0; }
        }

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(List);
        }

        public virtual void UnPack(PackReader reader)
        {
            List = reader.ReadList<T>();
        }
    }

    internal class StringResult : IPackable
    {
        public String Data;

        public StringResult()
        { }

        public StringResult(String data)
        {
            Data = data;
        }

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Data);
        }

        public virtual void UnPack(PackReader reader)
        {
            Data = reader.ReadString();
        }
    }

    internal class BoolResult : IPackable
    {
        /// <summary>
        /// Defaults to true, so a BoolResult built with the empty constructor reports success.
        /// </summary>
        public Boolean Success = true;

        public BoolResult()
        { }

        public BoolResult(Boolean success)
        {
            Success = success;
        }

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Success);
        }

        public virtual void UnPack(PackReader reader)
        {
            Success = reader.ReadBoolean();
        }
    }

    internal class LongResult : IPackable
    {
        public long Data;

        public LongResult()
        { }

        public LongResult(long data)
        {
            Data = data;
        }

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Data);
        }

        public virtual void UnPack(PackReader reader)
        {
            reader.Read(out Data);
        }
    }

    internal class RPCListResponse<T> : RPCResponse<ListResult<T>> where T : IPackable, new()
    {
        public RPCListResponse()
        {
        }

        /// <summary>
        /// Also false when a result arrived but its list is null.
        /// </summary>
        public override bool HasResult()
        {
            return Result != null && Result.List != null;
        }
        /// <summary>
        /// Returns a new empty list each time the result or its list is missing, so items added to
        /// that list are not kept.
        /// </summary>
        public List<T> List
        {
            get
            {
                if (Result != null && Result.List != null)
                    return Result.List;
                return new List<T>();
            }
        }
    }

    internal class RPCLongeResponse : RPCResponse<LongResult>
    {
        public RPCLongeResponse()
        {
        }

        /// <summary>
        /// Returns 0 when no result arrived, which looks the same as a real 0 unless HasResult is
        /// checked.
        /// </summary>
        public long Value
        {
            get { return Result == null ? 0 : Result.Data; }
        }
    }

    internal class RPCBoolResponse : RPCResponse<BoolResult>
    {
        public RPCBoolResponse()
        {
        }

        /// <summary>
        /// Returns false when no result arrived, even though a new BoolResult starts as true.
        /// </summary>
        public bool Success
        {
            get { return Result == null ? false : Result.Success; }
        }
    }
}
