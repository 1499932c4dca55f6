/*
 * Shape returned for an attachment link: object type, business object id and key.
 */
using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Application
{
    public class SysFileObjectOutput
    {
        public int ObjectType { get; set; }

        public long ObjectId { get; set; }

        public long Id { get; set; }
    }
}
