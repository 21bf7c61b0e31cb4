/*
 * Holds the separator characters that `ClientMessageParser` splits server messages on, from the
 * outer '|' segments down to the '#' nested lists.
 */
namespace FenriZa
{
	public static class Constants
	{
		public static char[] SegmentSeparator = new[]
												{
													'|'
												};

		public static char[] ContentSeparator = new[]
												{
													'^'
												};

		public static char[] ListItemSeparator = new[]
													{
														'`'
													};

		public static char[] ListItemContentSeparator = new[]
														{
															'~'
														};

		public static char[] NestedListSeparator = new[]
												{
													'#'
												};
	}
}
