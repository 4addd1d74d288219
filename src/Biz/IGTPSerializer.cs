/*
 * Declares a two-way conversion contract between objects and a serialized form, where both the
 * input and the output are typed only as object.
 */
using System.Reflection.Emit;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Common;


namespace VALRELIO.Runtime.Biz
{
    public interface IGTPSerializer
    {
        object Serialize(object obj);

        object Deserialize(object data);
    }
}
