/*
 * Checks that calling MelteDor.Resource.UpdateIdValues copies fixed id numbers into the matching
 * fields of Engine.Resource, one per resource kind. It also checks that the Toolbar styleable
 * array is handed over as the same object, not as a copy.
 */
using Xunit;

public class MelteDorTests
{
	[Fact]
	public void UpdateIdValuesHandsTheAppIdsToTheEngine()
	{
		// This must run before the asserts, because they read the engine fields it fills.
		MelteDor.Resource.UpdateIdValues();
		Assert.Equal(2131034112, Engine.Resource.Animation.abc_fade_in);
		Assert.Equal(2130771980, Engine.Resource.Attribute.title);
		Assert.Equal(2131427328, Engine.Resource.Boolean.abc_action_bar_embed_tabs);
		Assert.Equal(2131492939, Engine.Resource.Color.abc_background_cache_hint_selector_material_dark);
		Assert.Equal(2131165202, Engine.Resource.Dimension.abc_action_bar_content_inset_material);
		Assert.Equal(2130837504, Engine.Resource.Drawable.abc_ab_share_pack_mtrl_alpha);
		Assert.Equal(2131230770, Engine.Resource.Id.ALT);
		Assert.Equal(2131558400, Engine.Resource.Integer.abc_config_activityDefaultDur);
		Assert.Equal(2130968576, Engine.Resource.Layout.abc_action_bar_title_item);
		Assert.Equal(2131296256, Engine.Resource.String.abc_action_bar_home_description);
		Assert.Equal(2131361941, Engine.Resource.Style.AlertDialog_AppCompat);
		Assert.Equal(1, Engine.Resource.Styleable.ActionBar_title);

		// Assert.Same checks that both names refer to one array object. The index lookups below
		// then check that Toolbar_title and Toolbar_android_gravity select the expected entries in
		// that array.
		Assert.Same(MelteDor.Resource.Styleable.Toolbar, Engine.Resource.Styleable.Toolbar);
		Assert.Equal(29, Engine.Resource.Styleable.Toolbar.Length);
		Assert.Equal(Engine.Resource.Attribute.title, Engine.Resource.Styleable.Toolbar[Engine.Resource.Styleable.Toolbar_title]);
		Assert.Equal(16842927, Engine.Resource.Styleable.Toolbar[Engine.Resource.Styleable.Toolbar_android_gravity]);
	}
}
