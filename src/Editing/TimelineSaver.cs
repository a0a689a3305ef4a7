/*
 * Declares a public class and an internal class whose constructors do nothing and which have no
 * other members.
 */
using System.Xml.Serialization;
using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
    public class TimelineSaver
    {
        public TimelineSaver()
        {

        }

    }

    internal class TimelineSerializer
    {
        public TimelineSerializer()
        {

        }
    }
 }
