/*
 * Walks the view-state object graph that a page saves and records it as rows in a DataTable stored
 * in the trace context's data set, where ViewStateRender later reads it. CollectViewState unwraps
 * the outer pair layers and hands the control-tree part to a CollectContext. That context descends
 * the control tree: each control's own state goes through Collect, which tries the collectors in
 * list order and falls back to ToString, and each child entry is matched to a control by index or
 * id. Two stacks track the current control and the state-id path being built, so each value row
 * carries a path such as [2/2]["Text"]. Trace data is reached through reflection lookups, and when
 * the data-set lookup is null, both collecting and reading do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.UI {
	/// <summary>
	/// 提供了收集和呈现页面 <see cref="Page.ViewState"/> 的方法。
	/// </summary>
	public static class ViewStateTracer {
		private static readonly IList<IViewStateCollector> ViewStateCollectors
			= InitializeViewStateCollectors();

		/// <summary>
		/// These column names are shared with ViewStateRender. A row with ControlLevel set is read
		/// there as a control row, and any other row is read as a value row.
		/// </summary>
		internal const string ControlLevelField = "ControlLevel";
		internal const string ControlIdField = "ControlId";
		internal const string StateIdField = "StateId";
		internal const string ValueField = "Value";

		/// <summary>
		/// Collecting and GetCollectedData both use this name to find the table inside the trace
		/// data set.
		/// </summary>
		private const string TableName = "Trace_ZalriNia_ViewState";

		/// <summary>
		/// Resolved by reflection; when this is null, TracePageOutput reads the trace configuration
		/// section instead.
		/// </summary>
		private static readonly PropertyInfo TracePageOutputPropertyInfo = MemberFinder.GetProperty(typeof(TraceContext),
			"PageOutput", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
			typeof(bool));

		/// <summary>
		/// When this lookup is null, GetTraceDataSet returns null, so collecting stops early and
		/// GetCollectedData reports no data.
		/// </summary>
		private static readonly MethodInfo TraceGetDataMethodInfo = MemberFinder.GetMethod(typeof(TraceContext),
			"GetData", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
			typeof(DataSet));

		/// <summary>
		/// 收集 <see cref="Page.ViewState"/>。
		/// </summary>
		/// <param name="page"></param>
		/// <param name="state"></param>
		/// <exception cref="ArgumentNullException"><paramref name="page"/> 为空引用。</exception>
		public static void CollectViewState(System.Web.UI.Page page, Object state) {
			if (page == null) {
				throw new ArgumentNullException("page");
			}
			// 收集必须满足的必要条件。
			var dataSet = GetTraceDataSet(page.Trace);
			if (dataSet == null) {
				return;
			}

			var dataTable = dataSet.Tables[TableName];
			// An existing table is emptied rather than added to, so saving more than once in a
			// request keeps only the latest snapshot.
			if (dataTable != null) {
				dataTable.Rows.Clear();
			}
			else {
				dataTable = new DataTable(TableName) { Locale = CultureInfo.InvariantCulture };
				dataTable.Columns.Add(new DataColumn(ControlLevelField, typeof(int)));
				dataTable.Columns.Add(new DataColumn(ControlIdField, typeof(string)));
				dataTable.Columns.Add(new DataColumn(StateIdField, typeof(string)));
				dataTable.Columns.Add(new DataColumn(ValueField, typeof(string)));
				dataSet.Tables.Add(dataTable);
			}

			// 以下代码分解自：System.Web.UI.PageStatePersister.SaveViewState 方法。
			if (state == null) {
				// The table has already been created or cleared at this point, so a null state
				// leaves an empty table and the renderer shows only the headings.
				return;
			}
			// The code expects a Pair whose Second is another Pair, and it walks only that inner
			// Second. Other shapes are logged and collecting stops.
			var statePair = state as Pair;
			if (statePair == null) {
				WebUtility.GetPageLogger().Warning(LoggingTargets.Web, 5212, //
					Resources.Log_Page_ViewStateTracer_ViewStateTopIsNotPair, //
					page.Request.AppRelativeCurrentExecutionFilePath);
				return;
			}
			if (statePair.Second == null) {
				return;
			}
			var viewStatePair = statePair.Second as Pair;
			if (viewStatePair == null) {
				WebUtility.GetPageLogger().Warning(LoggingTargets.Web, 5213, //
					Resources.Log_Page_ViewStateTracer_ViewStateTopSecondIsNotPair, //
					page.Request.AppRelativeCurrentExecutionFilePath);
				return;
			}

			// 开始保存必要条件。
			var collectContext = new CollectContext(page, dataTable);
			collectContext.CollectRecursive(viewStatePair.Second);
		}

		internal static bool TracePageOutput(TraceContext trace) {
			// Returns false whenever tracing is off, before any reflection or configuration read
			// is done.
			if (!trace.IsEnabled) {
				return false;
			}
			// 针对 .NET Framework 4.0 中特殊处理的 System.Web.TraceContext.PageOutput 属性。
			if (TracePageOutputPropertyInfo != null) {
				return (bool)TracePageOutputPropertyInfo.GetValue(trace, null);
			}
			// 在 .NET Framework 4.0 之前的框架版本中，则直接读取配置文件。
			var traceSection = ConfigurationLoader.GetSection<TraceSection>("system.web/trace");
			return traceSection.PageOutput;
		}

		internal static DataTable GetCollectedData(TraceContext trace) {
			var dataSet = GetTraceDataSet(trace);
			if (dataSet == null) {
				return null;
			}
			// This is null when CollectViewState never created the table, for example when tracing
			// was off during the save.
			return dataSet.Tables[TableName];
		}

		private static IList<IViewStateCollector> InitializeViewStateCollectors() {
			return new List<IViewStateCollector> {
				new NormalViewStateCollector(),
				new PairViewStateCollector(),
				new TripletViewStateCollector(),
				new IndexedStringViewStateCollector(),
				new StringViewStateCollector(),
				new ArrayViewStateCollector(),
				new ListViewStateCollector(),
				new DictionaryViewStateCollector(),
				new EnumerableViewStateCollector()
			};
		}

		private static DataSet GetTraceDataSet(TraceContext trace) {
			if (TraceGetDataMethodInfo == null) {
				return null;
			}
			// The "as" cast gives null if the invoked method returns something that is not a
			// DataSet.
			return TraceGetDataMethodInfo.Invoke(trace, null) as DataSet;
		}

		/// <summary>
		/// Holds the state for one collection pass: the target table, a stack of controls whose top
		/// is the control being walked, and a stack of composed state ids whose top is the id used
		/// by Add.
		/// </summary>
		private sealed class CollectContext {
			private readonly DataTable dataTable;
			private readonly Stack<Control> controlStack = new Stack<Control>();
			private readonly Stack<string> stateIdStack = new Stack<string>();
			private readonly ILogger logger;

			internal CollectContext(System.Web.UI.Page page, DataTable dataTable) {
				this.dataTable = dataTable;
				logger = WebUtility.GetPageLogger();

				// The page is pushed first, so it writes the level-0 control row and is at the
				// bottom of the control stack.
				PushControl(page);
			}

			internal Control Control {
				get { return controlStack.Peek(); }
			}

			// 反向找到此方法的调用方：
			// System.Web.UI.Util.WriteViewStateList(HtmlTextWriter writer, ArrayList list)
			internal void CollectRecursive(object state) {
				if (state == null) {
					return;
				}

				// 针对子控件数据的 ArrayList，必定是 子控件ID1、数据1、子控件ID2、数据2……
				object controlData;
				ArrayList children = null;
				Pair pair;
				Triplet triplet;
				// A Pair holds the control's own data in First and its child list in Second. A
				// Triplet holds its own data in First and its child list in Third, and its Second
				// is not read here.
				if ((pair = state as Pair) != null) {
					controlData = pair.First;
					if (pair.Second != null) {
						children = pair.Second as ArrayList;
						if (children == null) {
							logger.Warning(LoggingTargets.Web, 5214, //
								Resources.Log_Page_ViewStateTracer_ChildViewStateIsNotArrayList, //
								Control.GetType().FullName);
						}
					}
				}
				else if ((triplet = state as Triplet) != null) {
					controlData = triplet.First;
					if (triplet.Third != null) {
						children = triplet.Third as ArrayList;
						if (children == null) {
							logger.Warning(LoggingTargets.Web, 5214, //
								Resources.Log_Page_ViewStateTracer_ChildViewStateIsNotArrayList, //
								Control.GetType().FullName);
						}
					}
				}
				else {
					logger.Debug(5211, //
						Resources.Log_Page_ViewStateTracer_CannotAnalyzeViewState, //
						Control.GetType().FullName);
					// A state that is neither a Pair nor a Triplet is logged at debug level and
					// recorded as a single ToString row.
					Add(state.ToString());
					return;
				}

				// Passing a null id pushes null as the top id, so nested ids start fresh; a Pair
				// inside gives "[1/2]", because formatting null yields an empty string.
				Collect(null, controlData);

				if (children == null) {
					return;
				}

				var control = Control;
				// The child list alternates a child id and that child's data, so the loop steps by
				// two.
				for (var i = 0; i < children.Count; i += 2) {
					var controlId = children[i];
					var childrenData = children[i + 1];

					// 得到子控件
					Control childControl;
					// An int id is taken as an index into Controls, and an index outside
					// 0..Count-1 counts as not found. Any other id is looked up with FindControl
					// using its string form.
					if (controlId is int) {
						var childIndex = (int)controlId;
						if (childIndex >= 0 && childIndex < control.Controls.Count) {
							childControl = control.Controls[childIndex];
						}
						else {
							childControl = null;
						}
					}
					else {
						childControl = control.FindControl(controlId.ToString());
					}
					// A child that cannot be resolved is logged, and its data is skipped entirely.
					if (childControl == null) {
						logger.Warning(LoggingTargets.Web, 5215, //
							Resources.Log_Page_ViewStateTracer_CannotFindChildControl, //
							Control.GetType().FullName, controlId);
						continue;
					}

					// The push writes the child's control row. The pop in finally keeps the
					// control stack balanced even if the recursive walk throws.
					PushControl(childControl);
					try {
						CollectRecursive(childrenData);
					}
					finally {
						PopControl();
					}
				}
			}

			internal void Collect(string stateId, object state) {
				if (state == null) {
					return;
				}

				// The composed id stays on the stack while the collectors run, so their nested
				// Collect and Add calls extend it or read it, and finally removes it afterwards.
				stateIdStack.Push(CreateStateId(stateId));
				try {
					// The first collector that returns true ends the search. If none accepts the
					// state, it is recorded as its ToString text under the current id.
					foreach (var viewStateCollector in ViewStateCollectors) {
						if (viewStateCollector.Collect(this, state)) {
							return;
						}
					}
					Add(state.ToString());
				}
				finally {
					stateIdStack.Pop();
				}
			}

			internal void Add(string value) {
				if (value == null) {
					return;
				}

				// Only the state-id and value columns are filled, leaving ControlLevel null so the
				// renderer treats this as a value row.
				var newDataRow = dataTable.NewRow();
				newDataRow[ViewStateTracer.StateIdField] = stateIdStack.Peek();
				newDataRow[ViewStateTracer.ValueField] = value;
				dataTable.Rows.Add(newDataRow);
			}

			private string CreateStateId(string stateId) {
				if (stateId == null) {
					return null;
				}

				// With an empty stack the id is used as it is. Otherwise it is appended to the
				// current top, so "[2/2]" followed by "[\"Text\"]" gives "[2/2][\"Text\"]".
				if (stateIdStack.Count == 0) {
					return stateId;
				}
				return string.Format(CultureInfo.InvariantCulture, @"{0}{1}",
					stateIdStack.Peek(), stateId);
			}

			private void PushControl(Control control) {
				controlStack.Push(control);

				var newDataRow = dataTable.NewRow();
				// The level is the depth below the page: the page gets 0 and its direct children
				// get 1.
				newDataRow[ViewStateTracer.ControlLevelField] = controlStack.Count - 1;
				// Control now returns the control that was just pushed, so the row records that
				// control's UniqueID.
				newDataRow[ViewStateTracer.ControlIdField] = Control.UniqueID;
				dataTable.Rows.Add(newDataRow);
			}

			private void PopControl() {
				controlStack.Pop();
			}
		}

		private interface IViewStateCollector {
			bool Collect(CollectContext collectContext, object state);
		}

		/// <summary>
		/// Accepts only an ArrayList of even length whose even slots all hold IndexedString keys.
		/// All keys are checked before anything is recorded, so a rejected list adds no rows.
		/// </summary>
		private sealed class NormalViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var normalState = state as ArrayList;
				if (normalState == null || normalState.Count % 2 != 0) {
					return false;
				}
				for (var i = 0; i < normalState.Count; i += 2) {
					if (!(normalState[i] is IndexedString)) {
						return false;
					}
				}

				for (var i = 0; i < normalState.Count; i += 2) {
					var key = ((IndexedString)normalState[i]).Value;
					var childState = normalState[i + 1];
					// Each key becomes a quoted index, so the key Text yields the id ["Text"] for
					// the value that follows it.
					collectContext.Collect(string.Format(CultureInfo.InvariantCulture,
						@"[""{0}""]", key), childState);
				}
				return true;
			}
		}

		private sealed class PairViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var pair = state as Pair;
				if (pair == null) {
					return false;
				}

				// Each half of the pair is labelled with its position out of two and collected on
				// its own.
				collectContext.Collect(@"[1/2]", pair.First);
				collectContext.Collect(@"[2/2]", pair.Second);
				return true;
			}
		}

		private sealed class TripletViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var triplet = state as Triplet;
				if (triplet == null) {
					return false;
				}

				collectContext.Collect(@"[1/3]", triplet.First);
				collectContext.Collect(@"[2/3]", triplet.Second);
				collectContext.Collect(@"[3/3]", triplet.Third);
				return true;
			}
		}

		private sealed class IndexedStringViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var indexedString = state as IndexedString;
				if (indexedString == null) {
					return false;
				}

				// An IndexedString is recorded as its Value text with no further descent.
				collectContext.Add(indexedString.Value);
				return true;
			}
		}

		/// <summary>
		/// Because this collector comes before the IEnumerable one, a string is recorded whole
		/// rather than enumerated character by character.
		/// </summary>
		private sealed class StringViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var text = state as string;
				if (text == null) {
					return false;
				}

				collectContext.Add(text);
				return true;
			}
		}

		private sealed class ArrayViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var array = state as Array;
				if (array == null) {
					return false;
				}


				// Elements get zero-based ids, so the third element is recorded under [2].
				for (var i = 0; i < array.Length; i++) {
					collectContext.Collect(string.Format(CultureInfo.InvariantCulture, @"[{0}]", i),
						array.GetValue(i));
				}
				return true;
			}
		}

		private sealed class ListViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var list = state as IList;
				if (list == null) {
					return false;
				}

				for (var i = 0; i < list.Count; i++) {
					collectContext.Collect(string.Format(CultureInfo.InvariantCulture, @"[{0}]", i),
						list[i]);
				}
				return true;
			}
		}

		private sealed class DictionaryViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var dictionary = state as IDictionary;
				if (dictionary == null) {
					return false;
				}

				// Entries are recorded in the dictionary's enumeration order, each under its key's
				// string form in quotes.
				foreach (DictionaryEntry entry in dictionary) {
					collectContext.Collect(string.Format(CultureInfo.InvariantCulture,
						@"[""{0}""]", entry.Key), entry.Value);
				}
				return true;
			}
		}

		private sealed class EnumerableViewStateCollector : IViewStateCollector {
			bool IViewStateCollector.Collect(CollectContext collectContext, object state) {
				var enumerable = state as IEnumerable;
				if (enumerable == null) {
					return false;
				}

				var index = 0;
				// The "?" suffix separates positions found by enumeration from real list indexes;
				// the third item gets the id [2?].
				foreach (var item in enumerable) {
					// 所有索引下标均为非负整数。
					collectContext.Collect(string.Format(CultureInfo.InvariantCulture,
						@"[{0}?]", index++), item);
				}
				return true;
			}
		}
	}
}
