/*
 * Tag that carries a name string, which V4Cell reads during evaluation.
 */
namespace FourthView
{
	public class NameTag : Tag
	{
		private string _name;
		public NameTag(string name)
			: base(TagType.Name)
		{
			_name = name;
		}
		public string Name { get { return _name; } }
	}
}
