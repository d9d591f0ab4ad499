// Made by aapt-resource-designer.sh from aapt's R.txt; do not edit.
namespace FourTwelve2.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
            public const int icon114 = 0x7f020001;
            public const int twitter32 = 0x7f020002;
        }
        public partial class Id
        {
            public const int sliding_tabs = 0x7f060000;
            public const int toolbar = 0x7f060001;
        }
        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }
        public partial class Raw
        {
            public const int audio_android_button_off = 0x7f040000;
            public const int audio_android_button_on = 0x7f040001;
            public const int audio_android_checkbox_off = 0x7f040002;
            public const int audio_android_checkbox_on = 0x7f040003;
            public const int audio_android_new_bin = 0x7f040004;
            public const int audio_android_new_column = 0x7f040005;
            public const int audio_android_score = 0x7f040006;
        }
        public partial class Style
        {
            public const int mytheme = 0x7f050000;
            public const int splashscreen = 0x7f050001;
        }
    }
}
