/*
 * Compares service entries by Name, StartMode and State, ignoring the other fields, and is used by
 * the Except call that finds new or changed services. The hash uses only Name, which stays
 * consistent with that equality.
 */
using System.Collections.Generic;
using PrisaZa;

namespace LanriVo.Class
{
    public class ServicesUtilCompara
    {
        public class ServiceComparer : IEqualityComparer<ServicesUtil>
        {
            /// <summary>
            /// Same reference or both null counts as equal; exactly one null counts as unequal.
            /// Otherwise, a change in description, status or path does not make two entries differ.
            /// </summary>
            public bool Equals(ServicesUtil service, ServicesUtil service2)
            {
                if (service == service2)
                {
                    return true;
                }
                else if (service == null || service2 == null)
                {
                    return false;
                }
                else
                    return (service.Name == service2.Name &&
                        service.StartMode == service2.StartMode &&
                        service.State == service2.State);
            }

            /// <summary>
            /// Hashing on Name alone is valid because equal entries always share a Name; a null
            /// Name on a non-null service would throw here.
            /// </summary>
            public int GetHashCode(ServicesUtil service)
            {
                if (service == null)
                {
                    return 0;
                }
                else
                    return service.Name.GetHashCode();
            }
        }

        public ServicesUtilCompara()
        {
        }
    }
}
