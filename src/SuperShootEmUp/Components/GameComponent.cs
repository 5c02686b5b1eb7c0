/*
 * Base record for named game objects: an integer ID, a Name that ToString returns, and a
 * string-to-string Variables dictionary. Both constructors create a fresh dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public class GameComponent
    {
        #region Constructor
        public GameComponent()
        {
            // -1 marks a component that has no assigned ID yet.
            ID = -1;
            Name = string.Empty;
            Variables = new Dictionary<string, string>();
        }



        public GameComponent(int id, string name)
        {
            ID = id;
            Name = name;
            Variables = new Dictionary<string, string>();
        }
        #endregion // Constructor



        #region Properties
        public int ID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Variables { get; set; }
        #endregion // Properties



        #region Public methods
        public override string ToString()
        {
            return Name;
        }
        #endregion // Public methods
    }
}
