namespace CyroRia.Controllers.AI
{
	/// <summary>
	/// An AI brain decorator. Supports both SOs through composition and runtime values.
	/// </summary>
	public class S_AI_Decorator
	{
		protected AIDecoratorType type;
		protected bool ticked;
		protected S_EnemyController controller;

		public S_AI_Decorator(S_BehaviorDecorator decoratorDescription, S_EnemyController controller)
		{
			type = decoratorDescription.DecoratorType;
			// Ticked is the asset's per-decorator flag; each subclass reads it as normal versus
			// negated.
			ticked = decoratorDescription.Ticked;
			this.controller = controller;
		}

		//This is a bit inefficient, should consider using one instance of these and performing all reads/writes therein, for all behaviors (or splitting brains into a static part defining reactions, and a dynamic data part).
		//OTOH, this allows for easily defining macro behaviors, while allowing for as much complexity as Unity's API allows.
		public virtual void ResetDecorator()
		{

		}
		public virtual bool Evaluate()
		{
			// The base decorator passes only when not ticked, which is the reverse of how the
			// subclasses use the flag.
			if (ticked)
			{
				return false;
			}
			return true;
		}
	}
}
