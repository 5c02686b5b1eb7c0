/*
 * Extends GameComponent with IsLocal and IsCpu flags, both false on creation. An instance can be
 * built from an ID and name, or from the current XML element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml;


namespace SuperShootEmUp.Components
{
    public class GameUser : GameComponent
    {
        #region Constructor
        public GameUser(int id, string name)
            : base(id, name)
        {
            IsLocal = false;
            IsCpu = false;
        }



        public GameUser(XmlReader reader)
        {
            // Reads the i and n attributes. int.Parse throws if i is missing or not a number.
            ID = int.Parse(reader.GetAttribute("i"));
            Name = reader.GetAttribute("n");

            IsLocal = false;
            IsCpu = false;
        }
        #endregion // Constructor

        #region Properties
        public bool IsLocal { get; set; }
        public bool IsCpu { get; set; }
        #endregion // Properties
    }
}
