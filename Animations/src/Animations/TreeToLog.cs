/*
 * Swaps a chopped tree for its log: raises treeChopped, hides the tree, shows the log and finishes
 * at once.
 */
namespace Animations
{

	public class TreeToLog : PieceAnimation
	{
		TreeLog tree;
		Log log;

		public TreeToLog(TreeLog tree, Log log) : base(tree)
		{
			this.tree = tree;
			this.log = log;
		}

		protected override void OnPlay()
		{
			Events.treeChopped?.Invoke(tree);
			tree.gameObject.SetActive(false);
			log.gameObject.SetActive(true);
			Finish();
		}

		/// <summary>
		/// Stopping applies the same swap without raising the event.
		/// </summary>
		protected override void OnStop()
		{
			tree.gameObject.SetActive(false);
			log.gameObject.SetActive(true);
		}
	}
}
