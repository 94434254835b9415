/*
 * Loads and saves database objects through an ApiChannel for BigDB. Load requests are caller
 * objects whose Convert wraps each returned record in a MyDbObject holding its key, version and
 * properties. A save snapshots each object's full property tree into a SaveRequest and queues it.
 * startSaves starts queued requests oldest first, holding back any whose objects are still being
 * sent and folding later snapshots of the same object into the one it starts. Execute sends only
 * the differences from each object's last saved state, then stores the new versions and state, and
 * Done wakes waiters and restarts the queue.
 */
using PlayerIOClient.Internal;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using MessageParts = PlayerIOClient.Internal.ApiChannel;

namespace PlayerIOClient.Internal
{
	internal class MyDB : BigDB
	{
		/// <summary>
		/// Shared by every load and save request this instance builds; saves reach it through
		/// SaveRequest.Owner.
		/// </summary>
		private ApiChannel channel;

		public MyDB(ApiChannel channel)
		{
			this.channel = channel;
		}

		public override void LoadOrCreate(string table, string key, Callback<DatabaseObject> successCallback, Callback<PlayerIOError> errorCallback)
		{
			// Sends a one-key batch and hands back its first element; a null success callback
			// stays null rather than being wrapped, and errors go straight to errorCallback.
			LoadKeysOrCreate(table, new string[] { key },
				successCallback == null ? (Callback<DatabaseObject[]>)null : delegate(DatabaseObject[] objs)
				{
					successCallback(objs[0]);
				}, errorCallback);
		}

		public override void LoadKeysOrCreate(string table, string[] keys, Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback)
		{
			// The request object is built and fired in one step; its Convert turns the reply into
			// DatabaseObjects before successCallback sees them.
			loadKeysOrCreate(table, keys).CallAsync(successCallback, errorCallback);
		}

		/// <summary>
		/// Builds one entry per key, in key order, each naming the same table, with LoadExisting
		/// set to true.
		/// </summary>
		DbLoad2 loadKeysOrCreate(string table, string[] keys)
		{
			return new DbLoad2()
			{
				Owner = this,
				Channel = channel,
				LoadExisting = true,
				Table = table,
				Objects = ListConverter.ConvertAll(keys, delegate(string k)
				{
					return new MessageParts.Dnet_ObjectProperties()
					{
						Key = k,
						Table = table,
					};
				})
			};
		}

		/// <summary>
		/// Turns a multi-load reply into DatabaseObjects; Owner and Table are copied into each one,
		/// so they must be set before the call is made.
		/// </summary>
		class DbLoad2 : ApiChannel.LoadMultiCaller<DatabaseObject[]>
		{
			public BigDB Owner;
			public string Table;

			public DbLoad2() { }

			public override DatabaseObject[] Convert(MessageParts.Dnet_LoadMultiResult output)
			{
				// A reply without an object list yields an empty array rather than null.
				if (output.Objects == null)
					return new DatabaseObject[0];

				return (DatabaseObject[])ListConverter.ConvertToArray(output.Objects, delegate(MessageParts.Dnet_ObjectMessage obj)
				{
					// The last argument is false, so objects made from a load are not marked for
					// create-if-missing on save; the MyDbObject constructor also makes the reply's
					// property list the object's server state.
					return new MyDbObject(Owner, Table, obj.Key, obj.Version, obj.Properties, false);
				});
			}
		}

		public override void LoadRange(string table, string index,
			object[] indexPath, object start, object stop, int limit,
			Callback<DatabaseObject[]> successCallback, Callback<PlayerIOError> errorCallback)
		{
			// Start and stop share the same index path and differ only in their last value; for
			// example path {"red", 5} with start 10 and stop 20 sends {"red", 5, 10} and {"red",
			// 5, 20}, and a null start sends just {"red", 5}.
			new DbLoadRange()
			{
				Owner = this,
				Channel = channel,
				Table = table,
				Index = index,
				StartIndexValue = makeRange(indexPath, start),
				StopIndexValue = makeRange(indexPath, stop),
				Limit = limit
			}.CallAsync(successCallback, errorCallback);
		}

		public class DbLoadRange : ApiChannel.LoadKeysCaller<DatabaseObject[]>
		{
			public BigDB Owner;
			public DbLoadRange() { }

			/// <summary>
			/// As in DbLoad2.Convert, each returned record becomes a MyDbObject whose server state
			/// is the reply's property list; Table here is the inherited request table set in
			/// LoadRange.
			/// </summary>
			public override DatabaseObject[] Convert(MessageParts.Dnet_LoadKeysFromResult output)
			{
				return (DatabaseObject[])ListConverter.ConvertToArray(output.Objects, delegate(MessageParts.Dnet_ObjectMessage o)
				{
					return new MyDbObject(Owner, Table, o.Key, o.Version, o.Properties, false);
				});
			}
		}

		protected override void DoSaveChanges(bool useOptimisticLocks, bool fullOverwrite, bool createIfMissing, DatabaseObject[] objects, Callback successCallback, Callback<PlayerIOError> errorCallback)
		{
			// Passing true for callAsync makes this return once the request is queued; results
			// arrive only through the callbacks.
			saveChanges(useOptimisticLocks, fullOverwrite, createIfMissing, objects, true, successCallback, errorCallback);	
		}

		/// <summary>
		/// With callAsync false the calling thread blocks until Done runs, and any error is thrown
		/// here as well as being passed to errorCallback.
		/// </summary>
		void saveChanges(bool useOptimisticLocks, bool fullOverwrite, bool createIfMissing, DatabaseObject[] objects, bool callAsync, Callback successCallback, Callback<PlayerIOError> errorCallback)
		{
			var save = new SaveRequest()
			{
				Owner = this,
				Objects = new List<DatabaseObject>(objects.Length),
				TargetState = new List<MessageParts.Dnet_PropertySetMessage>(objects.Length),
				FullOverwrite = fullOverwrite,
				UseOptimisticLocks = useOptimisticLocks,
				CreateIfMissing = createIfMissing,
				SuccessCallback = successCallback,
				ErrorCallback = errorCallback,
			};

			// Every object is checked before anything is queued, so one null or unsaved object
			// throws and leaves the queue untouched, even for objects earlier in the array.
			for (int i = 0; i != objects.Length; i++)
			{
				DatabaseObject dbo = objects[i];
						  
				if (dbo == null || !dbo.ExistsInDatabase)
				{
					throw new PlayerIOError(ErrorCode.GeneralError, "You can only save database objects that exists in the database");
				}					 

				save.Objects.Add(dbo);
				// TargetState holds the full property tree at this moment, not a diff; the diff
				// against server state is worked out later in Execute. OnlyIfVersion carries the
				// object's current version only when optimistic locks are asked for.
				save.TargetState.Add(new MessageParts.Dnet_PropertySetMessage()
				{
					Changes = getAllProperties(dbo),
					Key = dbo.Key,
					OnlyIfVersion = useOptimisticLocks ? getVersion(dbo) : null,
					Table = dbo.Table,
					FullOverwrite = fullOverwrite,
				});
			}

			// queuedSaves is also reached from Done, which can run on a thread-pool thread, so
			// every access goes through this lock.
			lock (this.queuedSaves)
			{
				this.queuedSaves.AddLast(save);
			}

			// Called outside the lock: startSaves takes the lock itself and runs Execute after
			// releasing it.
			startSaves();
			
			// The error is read only after IsDone is set; Done assigns FinalError before setting
			// the event, so the value seen here is final.
			if (!callAsync)
			{
				save.IsDone.WaitOne();
				if (save.FinalError != null)
					throw save.FinalError;
			}
		}

		/// <summary>
		/// One queued save: Objects[i] and TargetState[i] describe the same object, and startSaves
		/// may replace a TargetState entry with a newer snapshot before Execute runs.
		/// </summary>
		class SaveRequest
		{
			public MyDB Owner;
			public List<DatabaseObject> Objects;
			public List<MessageParts.Dnet_PropertySetMessage> TargetState;

			public bool FullOverwrite;
			public bool UseOptimisticLocks;
			public bool CreateIfMissing;

			public Callback SuccessCallback;
			public Callback<PlayerIOError> ErrorCallback;

			/// <summary>
			/// Starts unset and is set by Done, releasing any thread blocked in saveChanges.
			/// </summary>
			public System.Threading.ManualResetEvent IsDone = new System.Threading.ManualResetEvent(false);

			public PlayerIOError FinalError;
			
			/// <summary>
			/// True while any object of this save belongs to a save already started and not yet
			/// done; IsSaving lives on the object's core, so the flag is seen by every request
			/// naming that object.
			/// </summary>
			public bool AnyOutstanding
			{
				get
				{
					foreach (var o in Objects)
					{
						if (MyDB.getCore(o).IsSaving)
							return true;
					}
					return false;
				}
			}
			public void SetSaving(bool value)
			{
				foreach (var o in Objects)
				{
					MyDB.getCore(o).IsSaving = value;
				}
			}

			/// <summary>
			/// IsSaving is cleared and the queue restarted before the callbacks run, so saves
			/// waiting on these objects can go out without waiting for user code; exceptions from
			/// either callback are swallowed.
			/// </summary>
			public void Done(PlayerIOError error)
			{
				SetSaving(false);
				Owner.startSaves();

				FinalError = error;
				IsDone.Set();

				if (error == null && SuccessCallback != null)
				{
					try { SuccessCallback(); }
					catch { }
				}
				else if (error != null && ErrorCallback != null)
				{
					try { ErrorCallback(error); }
					catch { }
				}
			}

			/// <summary>
			/// Builds the network request from the snapshots: each object sends either its whole
			/// snapshot or just the differences from its server state, and objects with nothing to
			/// send are left out.
			/// </summary>
			public void Execute()
			{
				var updateForSave = new List<MessageParts.Dnet_PropertySetMessage>();

				// Marks which positions were sent, so the versions in the reply, which cover only
				// the sent objects, can be matched back to them.
				bool[] hasChanged = new bool[TargetState.Count];

				for (int i = 0; i != TargetState.Count; i++)
				{
					// ServerState is the property list last loaded or saved for this object; it is
					// null when none is held.
					var clientState = MyDB.getCore(Objects[i]).ServerState as List<MessageParts.Dnet_ObjectProperty>;

					// With no server state, or a full overwrite, the whole snapshot is sent;
					// otherwise getChanges gives only added, changed and removed properties.
					var properties = (clientState == null || TargetState[i].FullOverwrite) ? TargetState[i].Changes : MyDB.getChanges(clientState, TargetState[i].Changes);
					// A full overwrite is sent even when its property list is empty; any other
					// object with no differences is skipped.
					if (properties.Count > 0 || TargetState[i].FullOverwrite)
					{
						updateForSave.Add(new MessageParts.Dnet_PropertySetMessage()
						{
							Changes = properties,
							FullOverwrite = TargetState[i].FullOverwrite,
							Key = TargetState[i].Key,
							OnlyIfVersion = TargetState[i].OnlyIfVersion,
							Table = TargetState[i].Table,
						});
						hasChanged[i] = true;
					}
				}

				if (updateForSave.Count > 0)
				{
					Owner.channel.SaveObjectChanges(ApiChannel.LockTypes.NoLocks, updateForSave, CreateIfMissing, delegate(List<string> newVersions)
					{
						// c walks the reply's version list, taking one version per sent object in
						// the order updateForSave was built; with three objects of which only the
						// first and third changed, newVersions[0] goes to the first and
						// newVersions[1] to the third.
						int c = 0;
						for (int i = 0; i != Objects.Count; i++)
						{
							if (hasChanged[i])
							{
								var dbo = Objects[i];
								MyDB.setVersion(dbo, newVersions[c++]);
								// The sent snapshot becomes the new server state, so the next save
								// of this object is diffed against what was just written.
								MyDB.getCore(dbo).ServerState = TargetState[i].Changes;
							}
						}
						Done(null);
					}, delegate(PlayerIOError error)
					{
						Done(error);
					});
				}
				else
				{
					// With nothing to send, Done still runs, but on a thread-pool thread, so
					// callbacks never run inside the caller's save call and IsSaving is cleared as
					// on the network path.
					ThreadPool.QueueUserWorkItem(delegate(object param0)
					{
						Done(null);
					}, null);
				}
			}
		}
		
		/// <summary>
		/// Saves waiting to start, oldest first; guarded by locking the list itself.
		/// </summary>
		LinkedList<SaveRequest> queuedSaves = new LinkedList<SaveRequest>();

		/// <summary>
		/// Picks, under the lock, every save that can start now and removes it from the queue, then
		/// runs Execute on each after the lock is released.
		/// </summary>
		void startSaves()
		{
			List<SaveRequest> saves = null;
			lock (queuedSaves)
			{
				// Saves are walked from oldest. The walk stops at the first save whose objects are
				// still being sent, so no later save overtakes it.
				// The next node is taken before a started save leaves the list, as its Next is
				// cleared then.
				LinkedListNode<SaveRequest> following = null;
				for (var saveInfo = queuedSaves.First; saveInfo != null; saveInfo = following)
				{
					var save = saveInfo.Value;

					bool active = true;
					// SetSaving(true) on a save started earlier in this same walk also counts, so
					// a later save sharing an object with it ends the walk too.
					if (save.AnyOutstanding)
					{
						active = false;
						break;
					}

					if (active)
					{
						// For each object of the save being started, later queued saves are
						// scanned for the same object with the same overwrite and lock flags; each
						// match copies that newer snapshot in, so the last match wins.
						for (int i = 0; i != save.Objects.Count; i++)
						{
							var next = saveInfo.Next;
							while (next != null)
							{
								var save2 = next.Value;
								int n = 0;
								for (int i2 = 0; i2 < save2.Objects.Count; i2++)
								{
									if (save2.Objects[i2] == save.Objects[i] && save2.FullOverwrite == save.FullOverwrite && save2.UseOptimisticLocks == save.UseOptimisticLocks)
									{
										save.TargetState[i] = save2.TargetState[i2];
										n++;
									}
								}
								// n counts matches for this one object, so a later save is dropped
								// only when it consists solely of this object and has no
								// callbacks; otherwise it stays queued so its callbacks still
								// fire, often finding nothing left to send. Example: with queue
								// A(obj1, callback) then B(obj1, no callbacks), A takes B's
								// snapshot and B is removed.
								if (n > 0 && n == save2.Objects.Count && save2.SuccessCallback == null && save2.ErrorCallback == null)
								{
									var t = next.Next;
									queuedSaves.Remove(next);
									next = t;
									continue;
								}
								next = next.Next;
							}
						}


						following = saveInfo.Next;
						queuedSaves.Remove(saveInfo);
						// Marked before the lock is released, so any other walk of the queue sees
						// these objects as busy.
						save.SetSaving(true);
						if (saves == null)
							saves = new List<SaveRequest>();
						saves.Add(save);
					}
				}
			}
			if (saves != null)
			{
				foreach (var save in saves)
				{
					save.Execute();
				}
			}
		}
		
		/// <summary>
		/// Appends tail to the index path; a null path or a null tail adds nothing, so both null
		/// give an empty list.
		/// </summary>
		List<MessageParts.Dnet_GenericBigDBEntry> makeRange(object[] indexPath, object tail)
		{
			object[] values = new object[(indexPath == null ? 0 : indexPath.Length) + (tail == null ? 0 : 1)];

			if (indexPath != null)
				Array.Copy(indexPath, values, indexPath.Length);
			if (tail != null)
				values[values.Length - 1] = tail;

			return convertIndexValue(values);
		}
		
		/// <summary>
		/// Maps each value by its exact runtime type, so a short or decimal, for example, is not
		/// widened but rejected with the error below.
		/// </summary>
		List<MessageParts.Dnet_GenericBigDBEntry> convertIndexValue(params object[] values)
		{
			return ListConverter.ConvertAll<object, MessageParts.Dnet_GenericBigDBEntry>(values, delegate(object value)
			{
				Type type = value.GetType();

				if (type == typeof(string))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.String,
						String = (string)value
					};
				}
				else if (type == typeof(int))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Int,
						Int = (int)value
					};
				}
				else if (type == typeof(uint))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.UInt,
						UInt = (uint)value
					};
				}
				else if (type == typeof(long))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Long,
						Long = (long)value
					};
				}
				else if (type == typeof(float))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Float,
						Float = (float)value
					};
				}
				else if (type == typeof(bool))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Bool,
						Bool = (bool)value
					};
				}
				else if (type == typeof (double))
				{
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Double,
						Double = (double)value
					};
				}
				else if (type == typeof (DateTime))
				{
					var dateTime = (DateTime)value;
					// Milliseconds since the Unix epoch, truncated toward zero by the cast; a time
					// two seconds and 0.7 ms after the epoch gives 2000.
					long msSince1970 = (long)((dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
					
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.DateTime,
						DateTime = msSince1970
					};
				}
				else
				{
				    throw new PlayerIOError(ErrorCode.InternalError, "You cannot use the type " + type.Name + " in an index value");
				}
			});
		}

		/// <summary>
		/// Thin wrappers over DatabaseCore's static accessors; the int overload of getCore serves
		/// arrays, whose entries are keyed by index.
		/// </summary>
		static string getVersion(DatabaseObject obj)
		{
			return DatabaseCore<string>.GetVersion(obj);
		}

		static void setVersion(DatabaseObject obj, string newVersion)
		{
			DatabaseCore<string>.SetVersion(obj, newVersion);
		}

		static DatabaseCore<string> getCore(DatabaseObject obj)
		{
			return DatabaseCore<string>.GetCore(obj);
		}

		static DatabaseCore<int> getCore(DatabaseArray arr)
		{
			return DatabaseCore<int>.GetCore(arr);
		}

		/// <summary>
		/// Diffs two object property lists by name: new or type-changed properties are sent whole,
		/// scalars only when their value differs, nested objects and arrays by recursing, and names
		/// found only in current come back with a null Value. Example: current {a:1, b:"x"} and
		/// target {a:2} give {a:2, b:null}.
		/// </summary>
		static List<MessageParts.Dnet_ObjectProperty> getChanges(List<MessageParts.Dnet_ObjectProperty> current, List<MessageParts.Dnet_ObjectProperty> target)
		{
			List<MessageParts.Dnet_ObjectProperty> changes = new List<MessageParts.Dnet_ObjectProperty>();

			for (int i2 = 0; i2 < target.Count; i2++)
			{
				var c = target[i2];

				MessageParts.Dnet_GenericBigDBEntry cv = null;
				if (current != null)
				{
					for (int i1 = 0; i1 < current.Count; i1++)
					{
						var c_i = current[i1];
						if (c_i.Name == c.Name)
						{
							cv = c_i.Value;
							break;
						}
					}
				}
				// cv is null when the name is absent from current; a type change is treated like a
				// new property and the whole value is sent.
				if (cv == null || cv.ValueType != c.Value.ValueType)
				{
					changes.Add(c);
				}
				else
				{
					switch (c.Value.ValueType)
					{
						case MessageParts.PropertyType.Obj:
							// A nested object or array is added even when its own diff is empty,
							// so a target holding any nested object or array never yields an empty
							// change list.
							var sub = cv != null && cv.ValueType == MessageParts.PropertyType.Obj ? getChanges(cv.ObjectProperties, c.Value.ObjectProperties) : c.Value.ObjectProperties;
							changes.Add(new MessageParts.Dnet_ObjectProperty() { Name = c.Name, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Obj, ObjectProperties = sub } });
							break;
						case MessageParts.PropertyType.Array:
							var sub2 = cv != null && cv.ValueType == MessageParts.PropertyType.Array ? getChanges(cv.ArrayProperties, c.Value.ArrayProperties) : c.Value.ArrayProperties;
							changes.Add(new MessageParts.Dnet_ObjectProperty() { Name = c.Name, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Array, ArrayProperties = sub2 } });
							break;
						case MessageParts.PropertyType.String:
							if (cv.String != c.Value.String)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Int:
							if (cv.Int != c.Value.Int)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.UInt:
							if (cv.UInt != c.Value.UInt)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Long:
							if (cv.Long != c.Value.Long)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Bool:
							if (cv.Bool != c.Value.Bool)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Float:
							if (cv.Float != c.Value.Float)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Double:
							if (cv.Double != c.Value.Double)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.ByteArray:
							// Byte arrays are compared by content through equal, not by reference.
							if (!equal(cv.ByteArray, c.Value.ByteArray))
								changes.Add(c);
							break;
						case MessageParts.PropertyType.DateTime:
							if (cv.DateTime != c.Value.DateTime)
								changes.Add(c);
							break;
					}
				}
			}

			// Second pass finds removals: names in current with no match in target.
			if (current != null)
			{
				foreach (var c in current)
				{
					bool found = false;
					foreach (var t in target)
					{
						if (c.Name == t.Name)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						changes.Add(new MessageParts.Dnet_ObjectProperty() { Name = c.Name, Value = null });
					}
				}
			}
			return changes;
		}

		/// <summary>
		/// Same diff as the object version, but entries are matched by Index instead of Name.
		/// </summary>
		static List<MessageParts.Dnet_ArrayProperty> getChanges(List<MessageParts.Dnet_ArrayProperty> current, List<MessageParts.Dnet_ArrayProperty> target)
		{
			List<MessageParts.Dnet_ArrayProperty> changes = new List<MessageParts.Dnet_ArrayProperty>();

			for (int i2 = 0; i2 < target.Count; i2++)
			{
				var c = target[i2];

				MessageParts.Dnet_GenericBigDBEntry cv = null;
				if (current != null)
				{
					for (int i1 = 0; i1 < current.Count; i1++)
					{
						var c_i = current[i1];
						if (c_i.Index == c.Index)
						{
							cv = c_i.Value;
							break;
						}
					}
				}
				if (cv == null || cv.ValueType != c.Value.ValueType)
				{
					changes.Add(c);
				}
				else
				{
					switch (c.Value.ValueType)
					{
						case MessageParts.PropertyType.Obj:
							var sub = cv != null && cv.ValueType == MessageParts.PropertyType.Obj ? getChanges(cv.ObjectProperties, c.Value.ObjectProperties) : c.Value.ObjectProperties;
							changes.Add(new MessageParts.Dnet_ArrayProperty() { Index = c.Index, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Obj, ObjectProperties = sub } });
							break;
						case MessageParts.PropertyType.Array:
							var sub2 = cv != null && cv.ValueType == MessageParts.PropertyType.Array ? getChanges(cv.ArrayProperties, c.Value.ArrayProperties) : c.Value.ArrayProperties;
							changes.Add(new MessageParts.Dnet_ArrayProperty() { Index = c.Index, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Array, ArrayProperties = sub2 } });
							break;
						case MessageParts.PropertyType.String:
							if (cv.String != c.Value.String)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Int:
							if (cv.Int != c.Value.Int)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.UInt:
							if (cv.UInt != c.Value.UInt)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Long:
							if (cv.Long != c.Value.Long)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Bool:
							if (cv.Bool != c.Value.Bool)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Float:
							if (cv.Float != c.Value.Float)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.Double:
							if (cv.Double != c.Value.Double)
								changes.Add(c);
							break;
						case MessageParts.PropertyType.ByteArray:
							if (!equal(cv.ByteArray, c.Value.ByteArray))
								changes.Add(c);
							break;
						case MessageParts.PropertyType.DateTime:
							if (cv.DateTime != c.Value.DateTime)
								changes.Add(c);
							break;
					}
				}
			}

			if (current != null)
			{
				foreach (var c in current)
				{
					bool found = false;
					foreach (var t in target)
					{
						if (c.Index == t.Index)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						// A null Value marks an index present in current but missing from target.
						changes.Add(new MessageParts.Dnet_ArrayProperty() { Index = c.Index, Value = null });
					}
				}
			}
			return changes;
		}

		/// <summary>
		/// Content equality: two nulls are equal, one null is not, otherwise lengths and then every
		/// byte must match.
		/// </summary>
		static bool equal(byte[] a, byte[] b)
		{
			if (a == null && b == null)
				return true;
			if ((a == null && b != null) || (b == null && a != null))
				return false;
			if (a.Length != b.Length)
				return false;

			for (int i = 0; i != a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Full snapshot of an object's properties, not a diff; saveChanges uses it as each
		/// TargetState.
		/// </summary>
		static List<MessageParts.Dnet_ObjectProperty> getAllProperties(DatabaseObject obj)
		{
			return getAllProperties(MyDB.getCore(obj));
		}

		/// <summary>
		/// Walks the core's dictionary in its own enumeration order, recursing through nested
		/// objects and arrays via their cores and converting scalars with getValue.
		/// </summary>
		static List<MessageParts.Dnet_ObjectProperty> getAllProperties(DatabaseCore<string> core)
		{
			List<MessageParts.Dnet_ObjectProperty> res = new List<MessageParts.Dnet_ObjectProperty>();
			foreach (var pair in core.Dictionary)
			{
				switch (pair.Value.ValueType)
				{
					case DatabaseValueType.Obj:
						res.Add(new MessageParts.Dnet_ObjectProperty() { Name = pair.Key, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Obj, ObjectProperties = getAllProperties(getCore(pair.Value.GetObject())) } });
						break;
					case DatabaseValueType.Array:
						res.Add(new MessageParts.Dnet_ObjectProperty() { Name = pair.Key, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Array, ArrayProperties = getAllProperties(getCore(pair.Value.GetArray())) } });
						break;
					default:
						res.Add(new MessageParts.Dnet_ObjectProperty() { Name = pair.Key, Value = getValue(pair.Value) });
						break;
				}
			}
			return res;
		}

		/// <summary>
		/// Same walk for an array core, keyed by index.
		/// </summary>
		static List<MessageParts.Dnet_ArrayProperty> getAllProperties(DatabaseCore<int> core)
		{
			List<MessageParts.Dnet_ArrayProperty> res = new List<MessageParts.Dnet_ArrayProperty>();
			foreach (var pair in core.Dictionary)
			{
				switch (pair.Value.ValueType)
				{
					case DatabaseValueType.Obj:
						res.Add(new MessageParts.Dnet_ArrayProperty() { Index = pair.Key, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Obj, ObjectProperties = getAllProperties(getCore(pair.Value.GetObject())) } });
						break;
					case DatabaseValueType.Array:
						res.Add(new MessageParts.Dnet_ArrayProperty() { Index = pair.Key, Value = new MessageParts.Dnet_GenericBigDBEntry() { ValueType = MessageParts.PropertyType.Array, ArrayProperties = getAllProperties(getCore(pair.Value.GetArray())) } });
						break;
					default:
						res.Add(new MessageParts.Dnet_ArrayProperty() { Index = pair.Key, Value = getValue(pair.Value) });
						break;
				}
			}
			return res;
		}

		/// <summary>
		/// Converts one stored value to its wire form; nested objects and arrays are converted
		/// recursively here too, and unknown types throw.
		/// </summary>
		static MessageParts.Dnet_GenericBigDBEntry getValue(DatabaseValue value)
		{
			switch (value.ValueType)
			{
				case DatabaseValueType.String:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.String,
						String = value.GetString()
					};
				case DatabaseValueType.Int:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Int,
						Int = value.GetInt()
					};
				case DatabaseValueType.UInt:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.UInt,
						UInt = value.GetUInt()
					};
				case DatabaseValueType.Long:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Long,
						Long = value.GetLong()
					};
				case DatabaseValueType.Bool:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Bool,
						Bool = value.GetBool()
					};
				case DatabaseValueType.Float:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Float,
						Float = value.GetFloat()
					};
				case DatabaseValueType.Double:
					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Double,
						Double = value.GetDouble()
					};
				case DatabaseValueType.ByteArray:
				{
					// The copy keeps the entry apart from the array GetBytes returned, so a
					// snapshot held in TargetState or ServerState does not follow later edits to
					// that array.
					var inMemory = value.GetBytes();
					var bytes = new byte[inMemory.Length];
					Array.Copy(inMemory, bytes, inMemory.Length);

					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.ByteArray,
						ByteArray = bytes
					};
				}
				case DatabaseValueType.DateTime:
				{
					var datetime = value.GetDateTime();
					// Same millisecond conversion as in convertIndexValue.
					long msSince1970 = (long)((datetime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);

					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.DateTime,
						DateTime = msSince1970
					};
				}
				case DatabaseValueType.Obj:
				{
					var core = getCore(value.GetObject());
					var props = core.Dictionary;

					var listOfProps = new List<MessageParts.Dnet_ObjectProperty>(props.Count);
					foreach (var p in props)
					{
						listOfProps.Add(new MessageParts.Dnet_ObjectProperty()
						{
							Name = p.Key,
							Value = getValue(p.Value)
						});
					}

					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Obj,
						ObjectProperties = listOfProps
					};
				}
				case DatabaseValueType.Array:
				{
					var core = getCore(value.GetArray());
					var props = core.Dictionary;

					var listOfProps = new List<MessageParts.Dnet_ArrayProperty>(props.Count);
					foreach (var p in props)
					{
						listOfProps.Add(new MessageParts.Dnet_ArrayProperty()
						{
							Index = p.Key,
							Value = getValue(p.Value)
						});
					}

					return new MessageParts.Dnet_GenericBigDBEntry()
					{
						ValueType = MessageParts.PropertyType.Array,
						ArrayProperties = listOfProps
					};
				}
				default:
					throw new Exception("Unexpected DbValueType:" + value.ValueType);
				
		   }
		}
	}
}
