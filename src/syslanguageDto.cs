/*
 * Language record taken from an import sheet row; Import maps a list of these to syslanguage
 * entities and then replaces each Id.
 */
using System;

namespace Norlavo.SYS.Application
{
    public class syslanguageDto
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Mean { get; set; }

        public string Remark { get; set; }



        public long Id { get; set; }

        public long TenantId { get; set; }

    }
}
