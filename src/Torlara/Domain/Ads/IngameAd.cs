using System;
using System.IO;
using UnityEngine;
using Torlara.Utils;
using Torlara.DataAccess;

namespace Torlara.Domain.Ads
{
    [Serializable]
    internal class IngameAd {

        private string serverPath;      
        private string fileName;        
        private int id;                 
        private DateTime startDate;     
        private DateTime endDate;       
        private int frequencyCap;       
        private string adName ;      	

        private bool isValid;           
        private bool isDownloaded;

        public string ServerPath    { get { return serverPath; } }
        public string FileName      { get { return fileName; } }
        public int ID               { get { return id; } }
        /// <summary>
        /// IDs are 1-based, so ID 1 maps to Index 0.
        /// </summary>
        public int Index            { get { return id - 1; } }
        public DateTime StartDate   { get { return startDate; } }
        public DateTime EndDate     { get { return endDate; } }
        public string AdName        { get { return adName; } }
        public int FrequencyCap     { get { return frequencyCap; } }
		
        /// <summary>
        /// Depends on LocalPaths being initialised. Before that, hermesDirectory is null and this
        /// yields the bare file name.
        /// </summary>
        public string LocalPath     { get { return LocalPaths.hermesDirectory + fileName; } }
        public bool IsValid         { get { return isValid; } }
        public bool IsDownloaded    { get { return isDownloaded; } }

        private IngameAd() { }

        public IngameAd(IngameAd ad) {
            serverPath = ad.serverPath;
            fileName = ad.fileName;
            id = ad.id;
            startDate = ad.startDate;
            endDate = ad.endDate;
            frequencyCap = ad.frequencyCap;
            adName = ad.adName;
            isValid = ad.IsValid;
            isDownloaded = ad.isDownloaded;
        }

         public static IngameAd FromParams(int id, string serverPath, string urlApp) {
            IngameAd ad = new IngameAd();

            if(serverPath.Contains("https")) {
                serverPath = "http" + serverPath.Substring(5);
            }

            ad.serverPath = serverPath;
            string[] bits = serverPath.Split('/');
            // The file name is the text after the last '/', e.g. ".../ads/banner.png" gives
            // "banner.png". A path ending in '/' gives an empty name.
            ad.fileName = bits[bits.Length - 1];
            ad.id = id;

            // A thousand-year window on each side of now, so DetermineIfValid passes for any
            // current clock.
            ad.startDate = DateTime.UtcNow.AddYears(-1000);
            ad.endDate = DateTime.UtcNow.AddYears(1000);
            // A large cap so AdjustFrequencyCap reductions do not exhaust it in practice.
            ad.frequencyCap = 10000;
            ad.adName = "ADNME";
			
            ad.isValid = true;
            // Marked not downloaded without checking disk. Call DetermineIfDownloaded to reflect
            // an existing local file.
            ad.isDownloaded = false;

            return ad;
        }

		/// <summary>
		/// Compares name, file and date window only; id, serverPath and frequencyCap are ignored.
		/// This is an overload, so collections that call object.Equals do not use it.
		/// </summary>
		public bool Equals (IngameAd otherAd) {
			if (adName != otherAd.adName) 				return false;
			if (fileName != otherAd.fileName) 			return false;
			if (startDate != otherAd.startDate) 		return false;
			if (endDate != otherAd.endDate) 			return false;

			return true;
		}

        [Obsolete("Was used in the old SDK where ad data was embedded in the file name itself")]
        public static IngameAd FromImageFilePath(string serverPath) {
            IngameAd ad = new IngameAd();

            string[] bits = serverPath.Split('/');
            ad.serverPath = serverPath;
            ad.fileName = bits[bits.Length - 1];

            // Expects at least five '_'-separated parts: id, start, end, cap, name. With no
            // further underscore, the name keeps the file extension, e.g. "3_x_y_5_promo.png"
            // gives id 3, cap 5, name "promo.png".
            string[] fileSlices = ad.fileName.Split('_');
            ad.id = int.Parse( fileSlices[0] );
            ad.startDate = TimeManip.ToHumanTime( fileSlices[1] );
            ad.endDate = TimeManip.ToHumanTime( fileSlices[2] );
            ad.frequencyCap = int.Parse( fileSlices[3] );
            ad.adName = fileSlices[4];

            // Sets isDownloaded from disk, unlike FromParams.
            ad.DetermineIfDownloaded();
            ad.DetermineIfValid();

            return ad;
        }

        internal void DetermineIfDownloaded() {
            isDownloaded = File.Exists(LocalPath);
        }

        internal void DetermineIfValid() {
            isValid = TimeManip.IsDateInRange(DateTime.UtcNow, startDate, endDate);
        }

        internal void AdjustFrequencyCap(int reduction) {
            // No lower bound, so the cap can go negative.
            frequencyCap -= reduction;
        }

        public override string ToString() {
            return    "Server path: "       + serverPath    +
                    " \nFile name : "       + FileName      +
                    " \nIs Valid : "        + isValid       +
                    "\nID : "               + id            +
                    " \nStart date : "      + startDate     +
                    " \nEnd date: "         + endDate       +
                    " \nFrequency cap : "   + frequencyCap  +
                    " \nCampaign name : "   + adName        ;
        }
    }
}
