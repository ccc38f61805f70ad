/*
 * Tree model that also owns observable root nodes, sets, adds, removes or clears roots, and syncs
 * the tree to the selection.
 */
using System.Collections.ObjectModel;
namespace FendeVel.Platform.General
{
	public interface ITreeModelFull<TNode,T>: ITreeModel<T> where TNode : ITreeNode<T>
	{
		ObservableCollection<TNode> RootNodes { get; }

		bool SynchTreeWithSelection();
		
		void Clear();

	  void SetRoot(T item, bool expandRoot);
	  void SetRoot(T item);
      void AddRoot(T item);
	  void AddRoot(T item, bool expand);

	  bool RemoveRoot(T item);
	}
}
