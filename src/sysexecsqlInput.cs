/*
 * Request types for the record endpoints: add takes the shared column set, update adds a required
 * Id, and delete and detail carry only the Id they look up.
 */
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;
using Norlavo.SYS.Core.Entity;
using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application
{
    public class AddsysexecsqlInput : sysexecsqlInput
    {
    }

    public class DeletesysexecsqlInput : BaseId
    {
    }

    public class UpdatesysexecsqlInput : sysexecsqlInput
    {
        /// <inheritdoc />
        [Required(ErrorMessage = "Id主键不能为空")]
        public long Id { get; set; }
    }

    public class QueryesysexecsqlInput : BaseId
    {
    }
}
