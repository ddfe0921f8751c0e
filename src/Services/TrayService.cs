/*
 * Adds a notification-area icon for the main window, with a menu to reopen it, create a clip or
 * exit, and a double-click that reopens it. Closing the window only hides it. The Exit item sets
 * _exiting before it calls Shutdown, so the Closing handler lets the window really close.
 */
using System.ComponentModel;
using System.Windows;
using CaptainsDeckhand.ViewModels;
using Forms=System.Windows.Forms;

namespace CaptainsDeckhand.Services;
public sealed class TrayService:IDisposable
{
    private readonly Forms.NotifyIcon _icon;
    private readonly Window _window;
    private bool _exiting;

    public TrayService(Window window,MainViewModel vm)
    {
        _window=window;
        var menu=new Forms.ContextMenuStrip();
        menu.Items.Add("Open Deckhand",null,(_,_)=>Open());
        menu.Items.Add("Create clip",null,(_,_)=>vm.CreateClipCommand.Execute(null));
        menu.Items.Add("Exit",null,(_,_)=>{_exiting=true;Application.Current.Shutdown();});
        _icon=new(){Icon=System.Drawing.SystemIcons.Application,Text="Captain's Deckhand",ContextMenuStrip=menu,Visible=true};
        _icon.DoubleClick+=(_,_)=>Open();
        window.Closing+=OnClosing;
    }

    /// <summary>
    /// Restores a minimised window as well as a hidden one, then brings it to the front.
    /// </summary>
    private void Open(){_window.Show();_window.WindowState=WindowState.Normal;_window.Activate();}

    private void OnClosing(object? sender,CancelEventArgs e)
    {
        if(_exiting) return;
        e.Cancel=true;
        _window.Hide();
    }

    public void Dispose(){_icon.Visible=false;_icon.Dispose();}
}
