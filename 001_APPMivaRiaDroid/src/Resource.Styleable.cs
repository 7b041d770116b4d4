// The declarations of the Styleable arrays that Resource.StyleableXml.Designer.cs fills in its static
// constructor (the aapt-generated part that declared them is not in the repository).
namespace APP_MivaRia.Droid {
	public partial class Resource {
		public partial class Styleable {
			/// <summary>
			/// No field has an initializer, so each is null until the static constructor of
			/// Styleable assigns it. C# runs that constructor once, before the first use of any
			/// static member of the class, so code that reads through Resource.Styleable never sees
			/// the null state. The fields are public and not readonly, so any code can replace an
			/// array or change its elements, and every later reader gets the changed values.
			/// </summary>
			public static int[]
				ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode, ActivityChooserView,
				AlertDialog, AnimatedStateListDrawableCompat, AnimatedStateListDrawableItem,
				AnimatedStateListDrawableTransition, AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout,
				AppCompatImageView, AppCompatSeekBar, AppCompatTextHelper, AppCompatTextView, AppCompatTheme,
				BottomAppBar, BottomNavigationView, BottomSheetBehavior_Layout, ButtonBarLayout, CardView, Chip,
				ChipGroup, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem,
				CompoundButton, CoordinatorLayout, CoordinatorLayout_Layout, DesignTheme, DrawerArrowToggle,
				FloatingActionButton, FloatingActionButton_Behavior_Layout, FlowLayout, FontFamily, FontFamilyFont,
				ForegroundLinearLayout, Fragment, FragmentContainerView, GradientColor, GradientColorItem,
				ItemsViewRendererTheme, LinearLayoutCompat, LinearLayoutCompat_Layout, ListPopupWindow,
				MaterialButton, MaterialCardView, MaterialComponentsTheme, MenuGroup, MenuItem, MenuView,
				NavigationView, PopupWindow, PopupWindowBackgroundState, RecycleListView, RecyclerView,
				ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, ScrollViewRendererTheme, SearchView,
				Snackbar, SnackbarLayout, Spinner, StateListDrawable, StateListDrawableItem, SwitchCompat, TabItem,
				TabLayout, TextAppearance, TextInputLayout, ThemeEnforcement, Toolbar, View, ViewBackgroundHelper,
				ViewStubCompat;
		}
	}
}
