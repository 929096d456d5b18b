using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the forms in a test: answers each message box they show, hands each other dialog they
/// open to the next step queued, and clicks controls as a tap does.
/// </summary>
static class Ui
{
    public static List<string> messages = new List<string>();
    public static DialogResult answer;
    public static string folder = Path.GetDirectoryName(typeof(FootballMonitor.frmStart).Assembly.Location);
    static Queue<Action<Form>> steps = new Queue<Action<Form>>();
    static List<Form> seen = new List<Form>();
    static Timer timer;
    static Form candidate;

    /// <summary>Starts answering on this thread: message boxes get the answer given.</summary>
    public static void Start(DialogResult messageanswer)
    {
        if (timer != null)
            timer.Dispose();
        messages.Clear();
        steps.Clear();
        seen.Clear();
        answer = messageanswer;
        timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate { Tick(); };
        timer.Start();
    }

    /// <summary>What to do with the next dialog opened; it runs from the dialog's own loop.</summary>
    public static void Then(Action<Form> step)
    {
        steps.Enqueue(step);
    }

    // A dialog is handed on once it has stayed on top for two ticks, so that what its Load shows
    // comes first.
    static void Tick()
    {
        Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
        if (top == null || seen.Contains(top))
        {
            candidate = null;
        }
        else if (top.GetType().Name == "MessageBoxForm")
        {
            seen.Add(top);
            messages.Add((string)top.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(top));
            top.DialogResult = answer;
            candidate = null;
        }
        else if (top != candidate)
        {
            candidate = top;
        }
        else
        {
            seen.Add(top);
            candidate = null;
            if (steps.Count > 0)
            {
                Action<Form> step = steps.Dequeue();
                top.BeginInvoke((MethodInvoker)delegate { step(top); });
            }
        }
    }

    /// <summary>Raises the control's Click as a tap on it does.</summary>
    public static void Click(Control control)
    {
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
    }

    public static T Get<T>(object o, string field)
    {
        return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    /// <summary>The controls below this one, in order, of the type asked.</summary>
    public static List<T> All<T>(Control parent) where T : Control
    {
        List<T> found = new List<T>();
        foreach (Control c in parent.Controls)
        {
            if (c is T)
                found.Add((T)c);
            found.AddRange(All<T>(c));
        }
        return found;
    }

    public static void Write(string file, string text)
    {
        File.WriteAllText(Path.Combine(folder, file), text);
    }

    public static string Read(string file)
    {
        return File.ReadAllText(Path.Combine(folder, file));
    }

    public const string Config = "[CRefresh]\n3\n[CShowReminderOnDay]\nTrue\n[CShowHalftimePopup]\nFalse\n[CPlaySound]\nFalse\n[CLog]\n2\n[CUseFile]\nFalse\n[CTeams]\nArsenal\n";
}
