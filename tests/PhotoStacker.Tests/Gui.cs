using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerGUI;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;

namespace PhotoStacker.Tests
{
    /// <summary>
    /// Drives the main window as a user would: its controls' own handlers, and the modal dialogs
    /// answered as they open.
    /// </summary>
    static class Gui
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Get<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length == args.Length)
                    {
                        try
                        {
                            return method.Invoke(o, args);
                        }
                        catch (TargetInvocationException e)
                        {
                            throw e.InnerException;
                        }
                    }
                }
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }

        /// <summary>
        /// Clicks a control's handler with plain event arguments.
        /// </summary>
        public static object Click(object o, string handler)
        {
            return Call(o, handler, null, EventArgs.Empty);
        }

        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next modal dialog that opens (a message box, a file or folder chooser or one
        /// of the program's dialogs) once, with the given action.
        /// </summary>
        public static void OnNextDialog(Action<Form> answer)
        {
            EventHandler handler = null;
            handler = (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible)
                    {
                        Application.Idle -= handler;
                        answer(form);
                        return;
                    }
                }
            };
            Application.Idle += handler;
        }

        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T) return (T)c;
                T inner = Find<T>(c);
                if (inner != null) return inner;
            }
            return null;
        }

        public static List<T> FindAll<T>(Control parent) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control c in parent.Controls)
            {
                if (c is T) found.Add((T)c);
                found.AddRange(FindAll<T>(c));
            }
            return found;
        }

        /// <summary>
        /// The main window as Program starts it, on a clean user folder with the given settings
        /// already saved. The purchase prompt is dated today, so closing shows no prompt.
        /// </summary>
        public static PhotoStackerForm Open(params SettingsBase[] saved)
        {
            Library.Clean();
            string root = StandInData.Root;
            UserSettings user = new UserSettings();
            user.LastPurchasePrompt = DateTime.Now;
            user.HasSeenInitialHelp = true;
            user.HasRunITunes = true;
            PhotoStackerController.SaveSettings(user);
            foreach (SettingsBase settings in saved)
            {
                PhotoStackerController.SaveSettings(settings);
            }
            PhotoStackerForm form = new PhotoStackerForm();
            form.Show();
            Pump(300);
            return form;
        }

        /// <summary>
        /// Closes the window and takes its handlers off the shared generator, as the end of the
        /// program would.
        /// </summary>
        public static void Close(PhotoStackerForm form)
        {
            form.Close();
            form.Dispose();
            BackgroundGenerator generator = PhotoStackerController.GetBackgroundGenerator();
            generator.GenerateProgressChanged -= (GenerateProgressChangedEvent)Delegate.CreateDelegate(
                typeof(GenerateProgressChangedEvent), form, typeof(PhotoStackerForm).GetMethod("m_Generator_GenerateProgressChanged", All));
            generator.WorkStopped -= (Garbera.Util.Threading.WorkStoppedEvent)Delegate.CreateDelegate(
                typeof(Garbera.Util.Threading.WorkStoppedEvent), form, typeof(PhotoStackerForm).GetMethod("m_Generator_WorkStopped", All));
            Pump(100);
        }
    }
}
