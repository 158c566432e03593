/*
 * Declares a GenericFile subclass that adds no members; its constructor passes the storage and
 * full path unchanged to the base class.
 */
using System;

namespace telvelio.IO
{
    public class AndroidFile : GenericFile
    {
        public AndroidFile(GenericStorage storage, String fullPath) : base(storage, fullPath)
        {
        }
    }
}
