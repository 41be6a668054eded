/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using TalveLia.SMS.CMPP2;

namespace CMPPHOST
{
    internal class ConnectCMPP
    {

        public ConnectCMPP()
        {
        }

    }
}
