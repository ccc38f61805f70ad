using System.Collections.Generic;
namespace FendeVel.Platform.General
{
  /// <summary>
  /// Data source behind a tree view; the tree asks it for children, text and tooltips per item.
  /// </summary>
  public interface ITreeModel<T>
  {
    /// <summary>
    /// Gets or sets the selected item. This property participates in 
    /// two-way data-binding: When the user changes selections in the tree view, 
    /// this property is set to the newly selected object.
    /// </summary>
    T SelectedItem { get; set; }
    /// <summary>
    /// Gets the children for the given item.  This method may return null, in 
    /// which case the TreeNode will assume this item has no children.
    /// </summary>
    /// <param name="parent">The parent of the items that should be returned.</param>
    /// <returns>An IEnumerable of objects that are children of item.</returns>
    IList<T> GetChildren(T parent);
    /// <summary>
    /// Gets whether or not the the given item can have children.
    /// </summary>
    /// <param name="item">The item to test.</param>
    /// <returns>True if the object can have children, false if it can't.</returns>
    bool CanHaveChildren(T item);
    /// <summary>
    /// Returns the text that should be displayed for a given item.
    /// </summary>
    /// <param name="item">The item to display.</param>
    /// <returns>The text which should be displayed in the tree view.</returns>
    /// 
    object GetValue(T item, string valueType);
    
    /// <summary>
    /// Returns the ToolTip string that should be displayed for a given item.
    /// </summary>
    /// <param name="item">The item to display.</param>
    /// <returns>The text which should be displayed in the tree view.</returns>
    /// 
    string GetToolTip(T item);
  }
}
