/*
 * Supplies in-place list shuffling, key-based de-duplication of sequences, and a set of readers
 * that each take one comma-separated application setting and return its entries trimmed of
 * surrounding whitespace. The readers share one pattern and differ only in the setting key they
 * read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace SELMELIN.Utilities
{
    public static class ListUtilities
    {
        public static void Shuffle<T>(this IList<T> list)
        {
            int num = list.Count;

            // Fisher–Yates shuffle walking backwards: each pass swaps the last unshuffled slot
            // with a random slot at or before it. For three items, num becomes 2 and picks from
            // 0–2, then 1 and picks from 0–1. Lists of zero or one item are left as they are.
            while (num > 1)
            {
                num--;
                // Next's upper bound is exclusive, so num + 1 lets the slot swap with itself.
                int index = ThreadSafeRandom.ThisThreadsRandom.Next(num + 1);
                T value = list[index];
                list[index] = list[num];
                list[num] = value;
            }
        }

        /// <summary>
        /// Runs lazily and keeps the first element seen for each key, in source order; later
        /// elements whose key is already in the set are skipped.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }

        }
        public static List<string> GetDevelopersMailList()
        {
            List<string> listOfMailReciepients = new List<string>();
            // A missing key yields null from AppSettings, and calling ToString on it throws a
            // NullReferenceException.
            string MailList = ConfigurationManager.AppSettings["DevelopersMailList"].ToString();
            // A setting of "a, b,,c" gives a, b, an empty entry and c; an empty setting gives a
            // list holding one empty string.
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }
        public static List<string> GetMailReceipientsAdministrativeRolesList()
        {
            List<string> listOfMailReciepients = new List<string>();
            string MailList = ConfigurationManager.AppSettings["MailReceipientsAdministrativeRoles"].ToString();
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }


        public static List<string> GetOnUserLockoutMailReciepientsRolesList()
        {
            List<string> listOfMailReciepients = new List<string>();
            string MailList = ConfigurationManager.AppSettings["OnUserLockout_MailReciepientsRoles"].ToString();
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }

        public static List<string> GetOnUserForgotPassword_MailReciepientsRoles()
        {
            List<string> listOfMailReciepients = new List<string>();
            string MailList = ConfigurationManager.AppSettings["OnUserForgotPassword_MailReciepientsRoles"].ToString();
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }

        public static List<string> GetOnUserCreateMailReceipientrRolesList()
        {
            List<string> listOfMailReciepients = new List<string>();
            string MailList = ConfigurationManager.AppSettings["OnUserCreate_MailReceipientRoles"].ToString();
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }

        public static List<string> GetOnUserPasswordChangedMailReceipientRolesList()
        {
            List<string> listOfMailReciepients = new List<string>();
            string MailList = ConfigurationManager.AppSettings["OnUserPasswordChanged_MailReceipientRoles"].ToString();
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }

        public static List<string> GetOnQuestionnaireCompletedBCCList()
        {
            List<string> listOfMailReciepients = new List<string>();
            string MailList = ConfigurationManager.AppSettings["OnQuestionnaireCompletedBCC"].ToString();
            listOfMailReciepients = MailList.Split(',').Select(i => i.Trim()).ToList();
            return listOfMailReciepients;
        }
    }
}
