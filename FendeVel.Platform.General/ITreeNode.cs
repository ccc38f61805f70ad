namespace FendeVel.Platform.General
{
	/// <summary>
	/// One node of a tree, wrapping the item in Tag and reaching data through Model.
	/// </summary>
	public interface ITreeNode<T>
	{
		#region Initialization
		ITreeModel<T> Model {get;set;}
		ITreeNode<T> Parent {get;set;}
		ITreeNode<T> Root {get;}
		T Tag { get; set; }
		void InitNode();
		#endregion

		bool IsSelected { get; set;}
		bool IsExpanded {get;set;}
		
		#region ItemStuff
    	/// <summary>
    	/// Generates the cache of children for this node.
    	/// </summary>
    	void Refresh();
    	void Update(T item);
    	/// <summary>
    	/// Removes this item from the list of items and refreshes the node.
    	/// </summary>
    	/// <param name="item">The item to remove.</param>
    	void Remove(T item);
    	void Add(T item);
    	
    	void Clear();
    	
    	bool Select(T item);
    	/// <summary>
    	/// Contains checks direct children only; the Deep forms search the whole subtree.
    	/// </summary>
    	bool Contains(T item);
    	bool DeepContains(T item);
    	bool DeepSelect(T item);

    	ITreeNode<T> CreateChild(T item);
    	
		#endregion 
	}
}
