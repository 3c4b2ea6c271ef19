/*
 * Shows a list of RoverStageData rows. Each row has the one-based stage number, the stage length
 * and the distance to that stage, both with two decimals. Rows may be recycled, so GetView sets
 * every text and the background on each call. The caller sets StageToHighlight to a zero-based
 * position; that row's table turns light green and every other row is set back to white.
 */
using PelreTo.Activities;
using PelreTo.Containers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using static PelreTo.Classes.RecordStageTimesAdapter;
using Debug = System.Diagnostics.Debug;

namespace PelreTo.Classes
{
    public class RoverAdapter : BaseAdapter
    {
        private Context context;
        public System.Collections.Generic.List<RoverStageData> Items;
        private LayoutInflater Inflater;
        /// <summary>
        /// -1 matches no position, so no row is highlighted until the caller sets an index.
        /// </summary>
        public int StageToHighlight = -1;

        public RoverAdapter(Activity context, System.Collections.Generic.List<RoverStageData> items)
        {
            this.context = context;
            Items = items;
            Inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }
        public RoverAdapter(Context context)
        {
            this.context = context;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Wraps the row's data in a new Java object on each call.
            return new roverAdapterItem(Items[position]);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = Inflater.Inflate(Resource.Layout.list_item_rover, parent, false);

            TextView stageName = view.FindViewById<TextView>(Resource.Id.StageName);
            TextView stageLength = view.FindViewById<TextView>(Resource.Id.StageLengthView);
            TextView stageDistance = view.FindViewById<TextView>(Resource.Id.StageDistanceView);


            // The format puts two literal spaces before the digits: position 4 shows "  5".
            stageName.Text = (position+1).ToString("  ##");
            // "##0.00" keeps at least one integer digit and two decimals: 0.5 shows as "0.50" and
            // 3.456 as "3.46".
            stageLength.Text = Items[position].Length.ToString("##0.00");
            stageDistance.Text = Items[position].DistanceToStage.ToString("##0.00");


            Color color = Color.White;
            TableLayout layout = view.FindViewById<TableLayout>(Resource.Id.tableLayout);
            // White is the default for every other row; this matters because a recycled view may
            // still carry the green from its previous position.
            if(StageToHighlight==position)
            {
                color = Color.LightGreen;
            }
            layout.SetBackgroundColor(color);

            return view;
        }

        // number of cells to display
        public override int Count
        {
            get { return Items.Count; }
        }

    }

    class RoverAdapterViewHolder : Java.Lang.Object
    {


    }

    public class roverAdapterItem : Java.Lang.Object
    {
        public RoverStageData Item;

        public roverAdapterItem(RoverStageData item)
        {
            Item = item;
        }
    }

}
