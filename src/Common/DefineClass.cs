/*
 * Maps each SOUND_EFFECT value to a .wav file in the sound folder under the application's startup
 * directory and plays it. GetSoundPath picks the file name by the enum's integer value, so the
 * order of SOUND_FILE_NAME has to match the declaration order of SOUND_EFFECT. PlaySoundEffect
 * builds that path, does nothing when the file is missing, and swallows any exception, so a sound
 * problem never reaches the caller.
 */
namespace MediaController.Common
{
    using System;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.IO;
    using System.Management;
    using System.Media;

    public static class DefineClass
    {
        /// <summary>
        /// Holds 37 names; an enum value of 37 or more, or a negative one, makes the lookup throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static readonly string[] SOUND_FILE_NAME =
        {
            "back.wav",
            "connect_call.wav",	
            "connect_network.wav",
            "disconnect_call.wav",
            "disconnect_network.wav",
            "ff.wav",
            "list_menu_move.wav",
            "low_battery.wav",	
            "main_menu_move.wav",
            "nokey.wav",
            "play_pause.wav",
            "popup.wav",
            "rew.wav",
            "select.wav",
            "start_rec.wav",
            "stop_rec.wav",
            "stroke.wav",
            "zoom.wav",
            "playtouch_on.wav",
            "playtouch_off.wav",
            "space_move_top_left.wav",
            "space_move_bottom_right.wav",
            "filebrowser_in.wav",
            "filebrower_out.wav",
            "select_ok.wav",
            "select_cancel.wav",
            "select_APP.wav",
            "setting_vol.wav",
            "msgbox_info.wav",
            "msgbox_question.wav",
            "msgbox_warning.wav",
            "appmode_grow_up.wav",
            "appmode_grow_down.wav",
            "app_remover.wav",
            "move_to_right_space.wav",
            "move_to_left_space.wav",
            "program_on.wav"
        };

        public static string GetSoundPath(SOUND_EFFECT sound)
        {
            // Example: the enum value 0 gives StartupPath followed by \sound\back.wav.
            return System.Windows.Forms.Application.StartupPath + @"\sound\" + SOUND_FILE_NAME[(int)sound];
        }

        public static void PlaySoundEffect(SOUND_EFFECT sound)
        {
            try
            {
                string path = DefineClass.GetSoundPath(sound);

                if (System.IO.File.Exists(path))
                {
                    SoundPlayer player = new SoundPlayer();
                    player.SoundLocation = path;
                    // Play loads and plays the file on another thread and returns at once.
                    player.Play();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
