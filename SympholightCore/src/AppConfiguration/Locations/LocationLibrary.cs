/*
 * Keeps two lists of places. One is a fixed set read from an XML resource embedded in the
 * assembly. The other is a user set read from and written back to an XML file whose path the
 * caller passes in. Each user Location has a matching PersistentLocation at the same index in a
 * serializable mirror list. Add, Rename and Remove change both lists at that index and then
 * rewrite the whole file. Load and save errors never reach the caller: a failed predefined load
 * and a failed save are logged, and a failed user load is dropped silently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Torverex.Contracts.Internal.Astronomy;
using log4net;

namespace SympholightCore.AppConfiguration.Locations
{
	public sealed class LocationLibrary
	{
		/// <summary>
		/// Manifest resource name of the predefined library. It must match the embedded file's full
		/// resource name exactly, or LoadReadOnlyLibrary finds nothing and PredefinedLocations
		/// stays empty.
		/// </summary>
		private const string LocationConfigLocation = "SympholightCore.AppConfiguration.Locations.LocationLibrary.xml";

		/// <summary>
		/// log4net logger in the "Notify" repository, so load and save errors go to the notifier
		/// and not to the plain log.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger("Notify", "Location Library");

		private readonly string _userXmlLocation;
		private readonly List<Location> _predefinedLocations;
		private readonly List<Location> _userLocations;
		/// <summary>
		/// Serializable mirror of _userLocations, kept at the same indexes. This is what
		/// SaveUserLibrary writes, so a change made to only one of the two lists would leave the
		/// file out of step with UserLocations.
		/// </summary>
		private readonly PersistentLocations _persistentUserLocations;

		public LocationLibrary(string userXmlLocation)
		{
			_userXmlLocation = userXmlLocation;
			_predefinedLocations = new List<Location>();
			// ReadOnlyCollection wraps the live list and does not copy it. These views therefore
			// show the entries loaded below and every later change without being rebuilt.
			PredefinedLocations = _predefinedLocations.AsReadOnly();
			_userLocations = new List<Location>();
			UserLocations = _userLocations.AsReadOnly();

			// Both lists must exist before loading, because the load methods append into them. The
			// user load also returns the mirror that the mutators rely on.
			LoadReadOnlyLibrary();
			_persistentUserLocations = LoadUserLibrary();
		}

		public ReadOnlyCollection<Location> PredefinedLocations { get; }

		public ReadOnlyCollection<Location> UserLocations { get; }

		/// <summary>
		/// Appends to both lists at their ends so the indexes stay aligned, then rewrites the file.
		/// There is no duplicate check, so adding an equal location twice stores it twice.
		/// </summary>
		public void Add(Location location)
		{
			_userLocations.Add(location);
			_persistentUserLocations.Locations.Add(new PersistentLocation
			                                       {
				                                       Name = location.Name,
				                                       Country = location.Country,
				                                       LatitudeDegrees = location.LatitudeDegrees,
				                                       LatitudeMinutes = location.LatitudeMinutes,
				                                       LocationLatitudeSign = location.LocationLatitudeSign,
				                                       LongitudeDegrees = location.LongitudeDegrees,
				                                       LongitudeMinutes = location.LongitudeMinutes,
				                                       LocationLongitudeSign = location.LocationLongitudeSign,
				                                       StandardName = location.TimeZoneStandardName,
				                                       DisplayName = location.TimeZoneDisplayName,
				                                       DaylightName = location.TimeZoneDaylightName
			                                       });

			SaveUserLibrary();
		}

		/// <summary>
		/// Builds a new Location with the new name and country and every other value copied from
		/// the old one. It replaces the old entry at the same index in both lists and saves.
		/// Returns the new instance, or null when the location is not in the user list (for example
		/// a predefined one), so callers must switch to the returned reference.
		/// </summary>
		public Location Rename(Location location, string newName, string newCountry)
		{
			// List.IndexOf compares with Location's Equals, so the match follows that type's
			// equality.
			var idx = _userLocations.IndexOf(location);
			if (idx != -1)
			{
				var sl = new Location(newName,
				                      newCountry,
				                      location.LatitudeDegrees,
				                      location.LatitudeMinutes,
				                      location.LocationLatitudeSign,
				                      location.LongitudeDegrees,
				                      location.LongitudeMinutes,
				                      location.LocationLongitudeSign,
				                      location.TimeZoneStandardName,
				                      location.TimeZoneDisplayName,
				                      location.TimeZoneDaylightName);

				_userLocations[idx] = sl;

				// Replacing by remove-then-insert at idx keeps the mirror in the same order as
				// _userLocations.
				_persistentUserLocations.Locations.RemoveAt(idx);
				_persistentUserLocations.Locations.Insert(idx, new PersistentLocation
				{
					Name = sl.Name,
					Country = sl.Country,
					LatitudeDegrees = sl.LatitudeDegrees,
					LatitudeMinutes = sl.LatitudeMinutes,
					LocationLatitudeSign = sl.LocationLatitudeSign,
					LongitudeDegrees = sl.LongitudeDegrees,
					LongitudeMinutes = sl.LongitudeMinutes,
					LocationLongitudeSign = sl.LocationLongitudeSign,
					StandardName = sl.TimeZoneStandardName,
					DisplayName = sl.TimeZoneDisplayName,
					DaylightName = sl.TimeZoneDaylightName
				});
				SaveUserLibrary();

				return sl;
			}
			return null;
		}

		/// <summary>
		/// Returns false, and leaves the file untouched, when the location is not in the user list.
		/// </summary>
		public bool Remove(Location location)
		{
			var idx = _userLocations.IndexOf(location);

			if (idx != -1)
			{
				_userLocations.RemoveAt(idx);
				_persistentUserLocations.Locations.RemoveAt(idx);
				SaveUserLibrary();
				return true;
			}
			return false;
		}

		/// <summary>
		/// File.Create truncates an existing file, so the whole user list is written on each
		/// change. A failure is only logged: the in-memory change stays but is not on disk.
		/// </summary>
		private void SaveUserLibrary()
		{
			try
			{
				using (Stream stream = File.Create(_userXmlLocation))
					_persistentUserLocations.SaveToXml(stream);
			}
			catch (Exception ex)
			{
				_log.Error("Error saving user location library.", ex);
			}
		}

		/// <summary>
		/// Reads the user file, adding one Location per persisted entry in file order, which sets
		/// up the index alignment. Any error is swallowed, including the missing file on a first
		/// run.
		/// </summary>
		private PersistentLocations LoadUserLibrary()
		{
			PersistentLocations locations = null;
			try
			{
				using (Stream stream = File.OpenRead(_userXmlLocation))
				{
					locations = PersistentLocations.FromXml(stream);
					for (var i = 0; i < locations.Locations.Count; i++)
					{
						var loc = locations.Locations[i];
						_userLocations.Add(new Location(loc.Name, loc.Country, loc.LatitudeDegrees, loc.LatitudeMinutes, loc.LocationLatitudeSign, loc.LongitudeDegrees, loc.LongitudeMinutes, loc.LocationLongitudeSign, loc.StandardName, loc.DisplayName, loc.DaylightName));
					}
				}
			}
			catch (Exception)
			{ }

			// Covers both a failed load (locations still null) and a file that parsed without a
			// Locations list. The empty container lets Add append, and the first save then creates
			// the file.
			if (locations?.Locations == null)
				locations = new PersistentLocations {Locations = new List<PersistentLocation>()};
			return locations;
		}

		private void LoadReadOnlyLibrary()
		{
			var names = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());
			// The name is checked before opening the resource, and the null check below still
			// guards the stream.
			if (names.Contains(LocationConfigLocation))
			{
				try
				{
					using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(LocationConfigLocation))
					{
						if (stream != null)
						{
							PersistentLocations locations = PersistentLocations.FromXml(stream);
							if (locations?.Locations != null)
							{
								for (var i = 0; i < locations.Locations.Count; i++)
								{
									var loc = locations.Locations[i];
									_predefinedLocations.Add(new Location(loc.Name, loc.Country, loc.LatitudeDegrees, loc.LatitudeMinutes,
									                                      loc.LocationLatitudeSign, loc.LongitudeDegrees,
									                                      loc.LongitudeMinutes, loc.LocationLongitudeSign,
									                                      loc.StandardName, loc.DisplayName, loc.DaylightName));
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					_log.Error("Error loading predefined location library.", ex);
				}
			}
		}
	}
}
