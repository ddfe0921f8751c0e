/*
 * Result of a live check; MainViewModel shows Message whenever Live is false.
 */
namespace CaptainsDeckhand.Models;
public sealed class LiveStatus
{
    public bool Success{get;set;}
    public bool Live{get;set;}
    public string Message{get;set;}="";
}
