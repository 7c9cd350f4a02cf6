// Stand-in for the Xamarin.Android host: its resource-id manager calls UpdateIdValues()
// when the app starts, so that the Engine library sees the app's final resource ids.
using System;

class Program
{
	static void Main()
	{
		Console.WriteLine("before: Engine.Resource.Attribute.title = " + Engine.Resource.Attribute.title);
		MelteDor.Resource.UpdateIdValues();
		Console.WriteLine("Engine.Resource.Animation.abc_fade_in = " + Engine.Resource.Animation.abc_fade_in);
		Console.WriteLine("Engine.Resource.Attribute.title = " + Engine.Resource.Attribute.title);
		Console.WriteLine("Engine.Resource.Layout.abc_action_bar_title_item = " + Engine.Resource.Layout.abc_action_bar_title_item);
		Console.WriteLine("Engine.Resource.Styleable.Toolbar = { " + string.Join(", ", Engine.Resource.Styleable.Toolbar) + " }");
	}
}
