/*
 * Pages through fragments added one by one, each with a title. Two parallel lists hold the
 * fragments and titles, and addFragment keeps them the same length so that index i matches in
 * both.
 */
using System.Collections.Generic;
using Android.Support.V4.App;

namespace Weather.Adapter
{
    public class SearchPageAdapter : FragmentPagerAdapter
    {
        private List<Fragment> mFragmentList = new List<Fragment>();
        private List<string> mFragmentTitleList = new List<string>();
        public SearchPageAdapter(FragmentManager fm) : base(fm)
        {
        }

        public override int Count
        {
            get { return mFragmentList.Count; }
        }

        public override Fragment GetItem(int position)
        {
            return mFragmentList[position];
        }


        // Indicator title
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            // The title is lower-cased using the current culture's rules.
            return new Java.Lang.String(mFragmentTitleList[position].ToLower());
        }
        /// <summary>
        /// The fragment and title are appended together, so their positions stay paired.
        /// </summary>
        public void addFragment(Fragment fragment, string title)
        {
            mFragmentList.Add(fragment);
            mFragmentTitleList.Add(title);
        }
    }
}
