// Stands in for Android.Text of Mono.Android: input types and spannable text.
using System;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 0x1,
		TextFlagNoSuggestions = 0x80000,
	}

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string text;

		public SpannableString(string text)
		{
			this.text = text;
		}

		public override string ToString() => text;
	}
}
