using System;
namespace Torleren.Vellelia.Controls
{
    /// <summary>A class that describes the instrument value collection editor control.</summary>	
    public class InstrumentValueCollectionEditor :
        System.ComponentModel.Design.CollectionEditor
    {
        #region -- InstrumentValueCollectionEditor --
        /// <summary>Initializes a new instance of the InstrumentValueCollectionEditor class with the specified type.</summary>	
        /// <param name="type">The System.Type of the collection this editor is to edit.</param>
        public InstrumentValueCollectionEditor(System.Type type)
            : base(type)
        {
        }
        #endregion

        #region -- CreateInstance --
        /// <summary>Gets the System.Type of the data structure this collection editor supports.</summary>
        /// <returns>An InstrumentValue.</returns>
        /// <param name="itemType">The type of the item to create.</param>
        protected override object CreateInstance(System.Type itemType)
        {
            // The item type passed in is ignored, so the designer always adds an InstrumentValue,
            // and every new entry starts at 0.0 for the user to edit.
            InstrumentValue item = new InstrumentValue(0.0);
            return item;
        }
        #endregion
    }
}
