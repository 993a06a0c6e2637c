/*
 * Pairs a TreeItem with a reflected MethodInfo so that a periodic updater can invoke that method
 * on that item. Both fields are public and are stored as given, with no null checks and no check
 * that the method belongs to the item's type.
 */
using System.Reflection;

namespace TorroNor
{
    /// <summary>
    /// A class for easy bookkeeping for periodic updates.
    /// </summary>
    public class UpdatePair
    {
        /// <summary>
        /// The tree item that will receive the update command.
        /// </summary>
        public TreeItem itemToUpdate;

        /// <summary>
        /// The reflected update function that will get called.
        /// This is stored as a MethodInfo, which makes it easier
        /// to get from item to item.
        /// </summary>
        public MethodInfo methodToCall;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="itemToUpdate">The TreeItem that will receive updates.</param>
        /// <param name="methodToCall">The reflected update method that will get called.</param>
        public UpdatePair(TreeItem itemToUpdate, MethodInfo methodToCall)
        {
            this.itemToUpdate = itemToUpdate;
            this.methodToCall = methodToCall;
        }
    }
}
