/*
 * Feeds a list of CurrentStageProgressData to an Android list view, one row per stage. Each row
 * shows the stage name, its start and finish times, the elapsed runner time and three buttons.
 * GetView fills a new or recycled row and stores the row position in each button's Tag. When a
 * button is clicked, its handler reads that Tag and raises RecordStageItemsButtonClick with a
 * ButtonIds value and the stage index. Items is the caller's own list and is read on every redraw.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using PelreTo.Activities;
using PelreTo.Containers;

using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using System;

namespace PelreTo.Classes
{
    public class RecordStageTimesAdapter : BaseAdapter
    {
        // Create an event for the delegate
        public event RecordStageItemsButtonClickEventHandler RecordStageItemsButtonClick;
        /// <summary>
        /// Values start at 1, so PauseResumeStageTimes is 2 and RecordFinishTime is 3; no member
        /// equals 0, the value a default-constructed args object holds.
        /// </summary>
        public enum ButtonIds
        {
            EditStageTimes = 0x1,
            PauseResumeStageTimes,
            RecordFinishTime
        }

        // Declare the event arguments class
        public class RecordStageTimesButtonEventArgs : System.EventArgs
        {
            public ButtonIds ButtonId;
            public int Stage;

            /// <summary>
            /// Leaves ButtonId and Stage at 0 until the fields are set.
            /// </summary>
            public RecordStageTimesButtonEventArgs()
            {

            }

            public RecordStageTimesButtonEventArgs(ButtonIds id, int stage)
            {
                ButtonId = id;
                Stage = stage;
            }
        }

        // Event Handler provides the resource id for the button
        public delegate void RecordStageItemsButtonClickEventHandler(object sender, RecordStageTimesButtonEventArgs e);

        // Raises the event
        public virtual void OnRecordStageTimesButtonClick(object sender, RecordStageTimesButtonEventArgs e)
        {
            // Skips the call when nothing has subscribed, since invoking a null delegate throws.
            if (RecordStageItemsButtonClick != null)
                RecordStageItemsButtonClick(sender, e);
        }

        /// <summary>
        /// sender is the clicked Button, and stage is the zero-based list position read from its
        /// Tag, not the one-based number on its label.
        /// </summary>
        public void RaiseRecordStageItemsButtonClickEvent(object sender, ButtonIds id, int stage)
        {
            if (RecordStageItemsButtonClick != null)
            {
                RecordStageTimesButtonEventArgs voa = new RecordStageTimesButtonEventArgs(id, stage);
                OnRecordStageTimesButtonClick(sender, voa);
            }
        }

        private Context context;
        public System.Collections.Generic.List<CurrentStageProgressData> Items;
        private LayoutInflater Inflater;

        /// <summary>
        /// Only this constructor sets Items and Inflater, and GetView and Count use both.
        /// </summary>
        public RecordStageTimesAdapter(Activity context, System.Collections.Generic.List<CurrentStageProgressData> items)
        {
            this.context = context;
            Items = items;
            Inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }
        public RecordStageTimesAdapter(Context context)
        {
            this.context = context; 
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Wraps the row's data in a Java object for the BaseAdapter API; each call makes a new
            // wrapper.
            return new adapterItem(Items[position]);
        }

        public override long GetItemId(int position)
        {
            // The position serves as the id, so an id follows the row slot rather than the stage
            // data if Items is reordered.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View aView = convertView; // re-use an existing view, if one is available

            // Inflates only when no recycled row is passed in. A recycled row keeps its old texts
            // and handlers, so every field below is set again.
            if (aView == null)
            {// otherwise create a new one
                aView = Inflater.Inflate(Resource.Layout.list_item_stage_progress, parent, false);
            }
            TextView StageName = aView.FindViewById<TextView>(Resource.Id.StageName);
            TextView RunnerTimeView = aView.FindViewById<TextView>(Resource.Id.RunnerTimeView);
            TextView StageStartView = aView.FindViewById<TextView>(Resource.Id.StageStartView);
            TextView StageFinishView = aView.FindViewById<TextView>(Resource.Id.StageFinishView);

            Button editBtn = aView.FindViewById<Button>(Resource.Id.StageEditBtn);
            // Tag is rewritten on every call because a recycled row may now show a different
            // position; the click handlers read the Tag when clicked instead of capturing
            // position.
            editBtn.Tag = position;
            Button pauseResumeBtn = aView.FindViewById<Button>(Resource.Id.StagePauseBtn);
            pauseResumeBtn.Tag = position;
            Button finishBtn = aView.FindViewById<Button>(Resource.Id.StageFinishBtn);
            finishBtn.Tag = position;

            // Labels show the one-based stage number: position 0 reads "Change Times 1".
            editBtn.Text = "Change Times " + (position + 1).ToString();
            finishBtn.Text = "Record Finish " + (position + 1).ToString();

            StageName.Text = Items[position].StageName;
            StageStartView.Text = Items[position].StartTime.ToShortTimeString();
            StageFinishView.Text = Items[position].FinishTime.ToShortTimeString();


            // The label switches between the resume and pause strings according to Paused, each
            // followed by the one-based stage number.
            if (Items[position].Paused)
                pauseResumeBtn.Text = Android.App.Application.Context.Resources.GetString(Resource.String.StageResumeTimingBtnTxt) + " " + (position + 1).ToString();
            else
                pauseResumeBtn.Text = Android.App.Application.Context.Resources.GetString(Resource.String.StagePauseTimingBtnTxt) + " " + (position + 1).ToString();

            // Elapsed time is finish minus start: a start of 08:10 and a finish of 09:35 give
            // 1:25:00, formatted by Helpers.TimeSpanShort. A zero or negative span leaves the
            // field blank.
            TimeSpan timeSpan = Items[position].FinishTime.Subtract(Items[position].StartTime);
            if (timeSpan > TimeSpan.Zero)
                RunnerTimeView.Text = Helpers.TimeSpanShort(timeSpan);
            else 
                RunnerTimeView.Text = string.Empty;

            // Attaches each handler only once per button view; without this check a recycled row
            // would gain another handler each time it is shown and raise the event several times
            // per click.
            if (!editBtn.HasOnClickListeners)
            {
                editBtn.Click += (sender, e) =>
                {
                    int thisPosition = (int)(sender as Button).Tag;
                    RaiseRecordStageItemsButtonClickEvent(sender, ButtonIds.EditStageTimes, thisPosition);
                };
            }
            if (!pauseResumeBtn.HasOnClickListeners)
            {
                pauseResumeBtn.Click += (sender, e) =>
                {
                    int thisPosition = (int)(sender as Button).Tag;
                    RaiseRecordStageItemsButtonClickEvent(sender, ButtonIds.PauseResumeStageTimes, thisPosition);
                };
            }
            if (!finishBtn.HasOnClickListeners)
            {
                finishBtn.Click += (sender, e) =>
                {
                    int thisPosition = (int)(sender as Button).Tag;
                    RaiseRecordStageItemsButtonClickEvent(sender, ButtonIds.RecordFinishTime, thisPosition);
                };
            }

            return aView;
        }

        // number of cells to display
        public override int Count
        {
            // The row count follows Items directly, so adding or removing items changes what the
            // list shows on its next redraw.
            get { return Items.Count; }
        }

        public void RegisterButtons()
        {

        }

    }

    class RecordStageTimesAdapterViewHolder : Java.Lang.Object
    {
 

    }

    /// <summary>
    /// Java-side wrapper returned by GetItem; callers get the CurrentStageProgressData back from
    /// its Item field.
    /// </summary>
    public class adapterItem : Java.Lang.Object
    {
        public CurrentStageProgressData Item;

        public adapterItem(CurrentStageProgressData item)
        {
            Item = item;
        }
    }

}
