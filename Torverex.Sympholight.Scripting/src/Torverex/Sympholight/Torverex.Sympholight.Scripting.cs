/*
 * Gives scripts access to file downloads, a master opacity level, logging, the media library and
 * mutex groups, forwarding each request to a service returned by ISX.get_E(). Every public method
 * and property accessor of these wrapper classes first calls CheckMethodLicense with the Scripting
 * API and its own MethodBase, so a failed check stops the call before any argument is validated.
 * Classes that hold services resolve them once in the constructor and throw if any is null.
 * Exception messages are looked up in ProtectedStrings by fixed offsets into a byte table that its
 * static constructor loads from an embedded resource.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using Torverex.License.Contracts.Internal;
namespace Torverex.Sympholight {
/// <summary>
/// Builds download jobs whose target path lies inside a user storage location, tagging every job as
/// created by scripting.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage","CA2214:DoNotCallOverridableMethodsInConstructors")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1032:ImplementStandardExceptionConstructors")]
sealed class
FileDownloadInternal:Torverex.Contracts.UserAccess.IFileDownload{
/// <summary>
/// Maps a UserLocation to a directory path; set once in the constructor and never replaced.
/// </summary>
readonly
Torverex.Contracts.UserAccess.IUserStorage
userStorage;
/// <summary>
/// Creates the actual download jobs; set once in the constructor like userStorage.
/// </summary>
readonly
Torverex.Contracts.Internal.UserAccess.IUserJobFactory
userJobFactory;
internal
FileDownloadInternal()
{
this.userStorage=ISX
.get_E();
this.userJobFactory=ISX
.get_E();
// Throwing here reports a missing service when the object is created, so the Create methods can
// use both fields without null checks.
if(this.userStorage==null){
throw new System.NullReferenceException(ProtectedStrings.Get(1296));}
if(this.userJobFactory==null){
throw new System.NullReferenceException(ProtectedStrings.Get(1365));}
}
/// <summary>
/// Joins dir and fileName and rejects the result if it resolves outside dir. For example, dir
/// "C:\data" with fileName "..\x.txt" resolves to "C:\x.txt", which does not start with "C:\data\",
/// so an ArgumentException is thrown. An empty or null dir is measured against the current
/// directory. The unresolved combined path is returned, not the full path.
/// </summary>
private static
System.String
CombineInStorage(
System.String
dir,
System.String
fileName)
{
var
path=
Path.Combine(dir,fileName);
var
root=
Path.GetFullPath(String.IsNullOrEmpty(dir)?".":dir);
// The trailing separator keeps a sibling such as "C:\data2\f" from passing the prefix test against
// "C:\data".
if(!root.EndsWith(Path.DirectorySeparatorChar.ToString(),StringComparison.Ordinal)){
root+=Path.DirectorySeparatorChar;}
var
full=
Path.GetFullPath(path);
// The prefix test ignores case, so "c:\DATA\f.txt" counts as inside "C:\data\".
if(!full.StartsWith(root,StringComparison.OrdinalIgnoreCase)){
throw new System.ArgumentException(ProtectedStrings.Get(1014),ProtectedStrings.Get(1095));}
return
path;}
/// <summary>
/// The source string is parsed with new Uri, which throws UriFormatException for malformed text.
/// The "as" cast returns null if the factory's job does not implement IFileDownloadJob.
/// </summary>
public
Torverex.Contracts.UserAccess.IFileDownloadJob
Create(
System.String
source,
Torverex.Contracts.UserAccess.UserLocation
destination,
System.String
fileName)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
if(String.IsNullOrEmpty(source)){
throw new System.ArgumentException(ProtectedStrings.Get(926),ProtectedStrings.Get(1001));}

if(String.IsNullOrEmpty(fileName)){
throw new System.ArgumentException(ProtectedStrings.Get(1014),ProtectedStrings.Get(1095));}
return
userJobFactory.GetFileDownloadJob(
new
System.Uri(source),
CombineInStorage(userStorage.GetPath(destination),
fileName),global::Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting)
as
Torverex.Contracts.UserAccess.IFileDownloadJob;}}
/// <summary>
/// Same as the string overload, but takes an already parsed Uri, so no parsing step can fail here.
/// </summary>
public
Torverex.Contracts.UserAccess.IFileDownloadJob
Create(
System.Uri
source,
Torverex.Contracts.UserAccess.UserLocation
destination,
System.String
fileName)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
if(source==null){
throw new System.ArgumentNullException(ProtectedStrings.Get(1001));}

if(String.IsNullOrEmpty(fileName)){
throw new System.ArgumentException(ProtectedStrings.Get(1014),ProtectedStrings.Get(1095));}
return
userJobFactory.GetFileDownloadJob(
source,
CombineInStorage(userStorage.GetPath(destination),
fileName),global::Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting)
as
Torverex.Contracts.UserAccess.IFileDownloadJob;}}
public
Torverex.Contracts.UserAccess.IFileDownloadJob
Create(
System.String
source,
Torverex.Contracts.UserAccess.UserLocation
destination)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
if(String.IsNullOrEmpty(source)){
throw new System.ArgumentException(ProtectedStrings.Get(926),ProtectedStrings.Get(1001));}
var
uri=
new
Uri(source);
// Accepts only file URIs, so a source such as an http address is rejected before any job is
// created.
if(!uri.IsFile||!uri.IsAbsoluteUri){
throw new ArgumentException(ProtectedStrings.Get(1112));}
var
dir=
userStorage.GetPath(destination);
var
fileName=
Path.GetFileName(uri.GetComponents(UriComponents.AbsoluteUri,UriFormat.Unescaped));
if(String.IsNullOrEmpty(fileName)||!Path.HasExtension(fileName)){
throw new ArgumentException(ProtectedStrings.Get(1183));}
return
userJobFactory.GetFileDownloadJob(uri,System.IO.Path.Combine(dir,fileName),global::Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting)
as
Torverex.Contracts.UserAccess.IFileDownloadJob;}}
public
Torverex.Contracts.UserAccess.IFileDownloadJob
Create(
System.Uri
source,
Torverex.Contracts.UserAccess.UserLocation
destination)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
if(source==null){
throw new ArgumentNullException(ProtectedStrings.Get(1001));}
var
dir=
userStorage.GetPath(destination);
var
fileName=
Path.GetFileName(source.AbsolutePath);
if(String.IsNullOrEmpty(fileName)||!Path.HasExtension(fileName)){
throw new ArgumentException(ProtectedStrings.Get(1183));}
return
userJobFactory.GetFileDownloadJob(source,System.IO.Path.Combine(dir,fileName),global::Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting)
as
Torverex.Contracts.UserAccess.IFileDownloadJob;}}}
/// <summary>
/// Exposes the master opacity level held by the service returned from ISX.get_E().
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage","CA2214:DoNotCallOverridableMethodsInConstructors")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1032:ImplementStandardExceptionConstructors")]
[NYX(
Torverex.License.Contracts.Internal.LicenseOptions.None)]
sealed class
GrandmasterInternal:Torverex.Contracts.IGrandmaster{
public
GrandmasterInternal()
{}
public
float
Opacity
{
get
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
ISX
.get_E().GrandMaster;}
set
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
// Clamps the value to the range 0 to 100 before storing it: 150 becomes 100 and -5 becomes 0.
var
v=
value;
v=
v<0?
0:v;
v=
v>100?
100:v;
ISX
.get_E().GrandMaster=v;}}}
/// <summary>
/// Passes script log calls to a single Log service method. Each named level fixes the severity and
/// passes notify through unchanged.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage","CA2214:DoNotCallOverridableMethodsInConstructors")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1032:ImplementStandardExceptionConstructors")]
[NYX(
Torverex.License.Contracts.Internal.LicenseOptions.None)]
sealed class
LoggingInternal:Torverex.Contracts.Logging.
ILogging{
public
LoggingInternal()
{}
public
Int32
MaxLogEntriesCount
{
get
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
ISX.get_E().MaxLogEntriesCount;}}
public
void
Info(
System.String
message,
System.Boolean
notify=
false)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
ISX.get_E()
.Log(message,Torverex.Contracts.Logging.
LogSeverity.
Info,notify);}
public
void
Debug(
System.String
message,
System.Boolean
notify=
false)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
ISX.get_E()
.Log(message,Torverex.Contracts.Logging.
LogSeverity.
Debug,notify);}
public
void
Error(
System.String
message,
System.Boolean
notify=
false)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
ISX.get_E()
.Log(message,Torverex.Contracts.Logging.
LogSeverity.
Error,notify);}
public
void
Fatal(
System.String
message,
System.Boolean
notify=
false)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
ISX.get_E()
.Log(message,Torverex.Contracts.Logging.
LogSeverity.
Fatal,notify);}
/// <summary>
/// Warn maps to LogSeverity.Warning. The other named methods use the severity of the same name.
/// </summary>
public
void
Warn(
System.String
message,
System.Boolean
notify=
false)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
ISX.get_E()
.Log(message,Torverex.Contracts.Logging.
LogSeverity.
Warning,notify);}
public
void
Log(
System.String
message,
Torverex.Contracts.Logging.LogSeverity
severity=
Torverex.Contracts.Logging.
LogSeverity.
Info,
System.Boolean
notify=
false)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
ISX.get_E()
.Log(message,severity,notify);}
public
Torverex.Contracts.Logging.ILogEntry[]
GetLogs()
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
// ToArray gives each call its own array, so callers can change the result without touching the
// service's sequence.
return
ISX.get_E()
.GetEvents().ToArray();}
public
Torverex.Contracts.Logging.ILogEntry[]
GetLogsBySeverity(
Torverex.Contracts.Logging.LogSeverityFilter
severityFilter)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
ISX.get_E()
.GetEvents(severityFilter).ToArray();}}
/// <summary>
/// Wraps the media library for scripts. It needs three services that are resolved in the
/// constructor, and it throws if any of them is missing.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage","CA2214:DoNotCallOverridableMethodsInConstructors")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1032:ImplementStandardExceptionConstructors")]
[NYX(
Torverex.License.Contracts.Internal.LicenseOptions.RequireIsDesignTime)]
sealed class
MediaLibraryInternal:Torverex.Contracts.Content.IMediaLibrary{
readonly
Torverex.Contracts.Internal.Content.IMediaLibraryProvider
mediaLibraryProvider;
readonly
Torverex.Contracts.Providers.IDesignTimeContentProvider
designTimeContentProvider;
readonly
Torverex.Contracts.Internal.UserAccess.IUserJobFactory
userJobFactory;
internal
MediaLibraryInternal()
{
this.mediaLibraryProvider=ISX
.get_E();
if(this.mediaLibraryProvider==null){
throw new System.NullReferenceException(ProtectedStrings.Get(1770));}
this.designTimeContentProvider=ISX
.get_E();
if(this.designTimeContentProvider==null){
throw new System.NullReferenceException(ProtectedStrings.Get(1857));}
this.userJobFactory=ISX
.get_E();
if(this.userJobFactory==null){
throw new System.NullReferenceException(ProtectedStrings.Get(1365));}
}
/// <summary>
/// Returns a new VSX instance on each call, so callers never share encoding parameter objects.
/// </summary>
public
Torverex.Contracts.Content.IEncodingParameters
CreateEncodingParameters()
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
new
VSX();}
public
Torverex.Contracts.Content.IEncodingParameters
CreateEncodingParameters(
Int32
width,
Int32
height,
Int32
bitRate)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
new
VSX(width,height,bitRate);}
public
Torverex.Contracts.Content.IMediaLibraryItem[]
Items
{
get
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
// Sorts by DisplayName with the default comparer. Cast throws InvalidCastException if any provider
// item does not implement IMediaLibraryItem.
return
mediaLibraryProvider
.Items.OrderBy(item=>
item.DisplayName)
.Cast<
Torverex.Contracts.Content.IMediaLibraryItem>().ToArray();}}
public
Torverex.Contracts.Content.IMediaLibraryItem[]
ItemsTree
{
get
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
mediaLibraryProvider
.ItemTree.OrderBy(item=>
item.DisplayName)
.Cast<
Torverex.Contracts.Content.IMediaLibraryItem>().ToArray();}}
/// <summary>
/// Guid.Empty is rejected with an exception rather than a false result. An id that is absent
/// returns false and changes nothing.
/// </summary>
public
System.Boolean
TryRemoveMediaLibraryItem(
System.Guid
id)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
if(id
==Guid.
Empty){
throw new System
.ArgumentException(ProtectedStrings.Get(1440),ProtectedStrings.Get(1511));}
if(mediaLibraryProvider.Contains(id))
{
mediaLibraryProvider.Remove(id);
return
true;}
return
false;}}
public
System
.Boolean
IsItemInUse(
System.Guid
id)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
if(id
==Guid.
Empty){
throw new System
.ArgumentException(ProtectedStrings.Get(1440),ProtectedStrings.Get(1511));}
// The && short-circuits, so the design-time provider is asked only about ids the library contains,
// and unknown ids return false.
return
mediaLibraryProvider.Contains(id)&&
designTimeContentProvider.IsInUse(id);}}
public
Torverex.Contracts.Content.IImportVideoJob
CreateImportVideoJob(
System.String
name,
System.String
sourceFilename,
Torverex.Contracts.UserAccess.UserLocation
sourceLocation,
System.String
mediaLibraryPath)
{
// Delegates with null encoding parameters. The license check therefore runs here and again in the
// five-argument overload.
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
CreateImportVideoJob(name,sourceFilename,sourceLocation,mediaLibraryPath,
null);}
public
Torverex.Contracts.Content.IImportVideoJob
CreateImportVideoJob(
System.String
name,
System.String
sourceFilename,
Torverex.Contracts.UserAccess.UserLocation
sourceLocation,
System.String
mediaLibraryPath,
Torverex.Contracts.Content.IEncodingParameters
encodingParameters)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());{
// Only the source file name and the library path are validated. name and encodingParameters are
// passed through as given, and encodingParameters may be null.
if(string.IsNullOrEmpty(sourceFilename)){
throw new ArgumentException(ProtectedStrings.Get(1516),ProtectedStrings.Get(1609));}

if(string.IsNullOrEmpty(mediaLibraryPath)){
throw new ArgumentException(ProtectedStrings.Get(1638),ProtectedStrings.Get(1737));}
return
userJobFactory
.GetImportVideoJob(name,sourceFilename,sourceLocation,mediaLibraryPath,encodingParameters,global::Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting);}}}
/// <summary>
/// Gives scripts playback control over mutex groups by id. Each control method looks up the group
/// through GetMutexGroup, so it never acts on a null group.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage","CA2214:DoNotCallOverridableMethodsInConstructors")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1032:ImplementStandardExceptionConstructors")]
[NYX(
Torverex.License.Contracts.Internal.LicenseOptions.RequireIsScripting)]
sealed class
MutexGroupsInternal:Torverex.Contracts.Content.IMutexGroups{
/// <summary>
/// Supplies the mutex groups; set once in the constructor.
/// </summary>
readonly
Torverex.Contracts.Providers.IRuntimeContentProvider
runtimeContentProvider;
internal
MutexGroupsInternal()
{
this.runtimeContentProvider=ISX
.get_E();
if(this.runtimeContentProvider==null){
throw new System.ArgumentNullException(ProtectedStrings.Get(1954));}
}
public
Torverex.Contracts.Content.IMutexGroup[]
GetMutexGroups()
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
// ToArray returns a new array on each call, taken from the provider's current MutexGroups.
return
runtimeContentProvider
.MutexGroups.
ToArray();}
public
Torverex.Contracts.Content.IMutexGroup
GetMutexGroupBy(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
return
GetMutexGroup(mutexGroupId);}
public
void
Play(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=GetMutexGroup(mutexGroupId);
mutexGroup.Play();}
public
void
Stop(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=GetMutexGroup(mutexGroupId);
mutexGroup.Stop();}
public
void
Pause(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=GetMutexGroup(mutexGroupId);
mutexGroup.Pause();}
public
void
Resume(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=GetMutexGroup(mutexGroupId);
// Resume maps to the group's Continue method.
mutexGroup.Continue();}
public
void
NextSequence(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=GetMutexGroup(mutexGroupId);
mutexGroup.NextSequence();}
public
void
PreviousSequence(
Int32
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=GetMutexGroup(mutexGroupId);
mutexGroup.PreviousSequence();}

/// <summary>
/// Private lookup shared by every id-based member. It runs the license check itself, so each public
/// caller triggers the check twice. An unknown id throws MutexGroupNotFoundException with the id
/// formatted into the message, rather than returning null.
/// </summary>
Torverex.Contracts.Content.
IMutexGroup
GetMutexGroup(
int
mutexGroupId)
{
ISX
.get_E().
CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
var
mutexGroup=
runtimeContentProvider
.GetMutexGroup(mutexGroupId);
if(mutexGroup==
null){
throw new Torverex
.Contracts.Exceptions.MutexGroupNotFoundException(
String.Format(ASX
.MutexGroupNotFoundException,mutexGroupId));}
return
mutexGroup;}}}
namespace Torverex.Sympholight {
using global::System;
using global::System.IO;
using global::System.Reflection;
using global::System.Text;
/// <summary>
/// Holds a byte table of length-prefixed UTF-16 strings that the wrapper classes read by offset for
/// their exception messages.
/// </summary>
sealed class ProtectedStrings{
/// <summary>
/// Filled once by the static constructor and only read after that.
/// </summary>
internal
static
readonly byte[] table;
static
ProtectedStrings()
{
if(table==null){
// The base64 text is turned into the manifest resource name used on the next lines.
var base64=
"RWN1ZS5TeW1waG9saWdodC5TY3JpcHRpbmck";
var data=Convert.FromBase64String(base64);
base64=System.Text.Encoding.UTF8.GetString(data,0,data.Length);
var manifestResource=Assembly.GetExecutingAssembly().GetManifestResourceStream(base64);
// The resource stream and a numeric argument are passed to PRX.E, and its result becomes the
// table.
table=PRX.E(97L,manifestResource);}}

/// <summary>
/// Reads a length prefix at offset, then decodes that many bytes as UTF-16. Because the length
/// counts bytes, 10 bytes yield 5 characters. The offset must point at a prefix, or an index or
/// range exception follows.
/// </summary>
internal static String Get(int offset)
{
var length=0;
// A clear top bit means a one-byte prefix holding a length from 0 to 127.
if((table[offset]& 0x80)==0)
{
length=table[offset];
offset+=1;}
else
if((table[offset]& 0x40)==0)
{
// Prefix bits 10 mean a two-byte, 14-bit length. Bytes 0x81 0x04 give (0x01 << 8) | 0x04 = 260
// bytes, which is 130 characters.
length=((table[offset]& ~0x80)<< 8);
length|=table[offset+1];
offset+=2;}
else
{
// Prefix bits 11 mean a four-byte, 30-bit length after the top two bits are masked. Bytes 0xC0
// 0x00 0x01 0x00 give 256.
length=((table[offset]& ~0xC0)<< 24);
length|=(table[offset+1]<< 16);
length|=(table[offset+2]<< 8);
length|=table[offset+3];
offset+=4;}
// A zero length returns the empty string without reading any text bytes.
if(length<1)
{
return string.Empty;}
var text=Encoding.Unicode.GetString(table,offset,length);
// Interning makes repeated lookups of the same offset return the same string instance.
return string.Intern(
text);}}}
