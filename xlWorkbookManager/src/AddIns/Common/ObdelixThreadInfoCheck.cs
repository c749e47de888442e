using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace ObroVik.AddIns.Common
{
    /// <summary>
    /// What the licence wrapper needs to know of a product: the licensing object's type and the
    /// product's names, read from the product's strings resources.
    /// </summary>
    public class ObdelixThreadInfoProperties
    {
        public Type ThreadType { get; private set; }
        public string ProductName { get; private set; }
        public string ProductCollectionName { get; private set; }
        public string ProductProtKey { get; private set; }
        public string ProductKeyPrefix { get; private set; }
        public string HelpFilename { get; private set; }

        /// <summary>
        /// strings holds ProductName, ProductProtKey and ProductKeyPrefix; productCollectionName is
        /// null for a product sold on its own. The help file lies beside the product's assembly.
        /// </summary>
        public void Init(Type threadType, ResourceManager strings, string productCollectionName, Assembly assembly)
        {
            ThreadType = threadType;
            ProductName = strings.GetString("ProductName");
            ProductProtKey = strings.GetString("ProductProtKey");
            ProductKeyPrefix = strings.GetString("ProductKeyPrefix");
            ProductCollectionName = productCollectionName;
            HelpFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath), "Help.chm");
        }
    }

    /// <summary>
    /// The licence check: it passes only when the licensing object reports the product registered
    /// or activated, or trial days left. Otherwise it shows the trial form, where a valid key is the
    /// only way on, and fails.
    /// </summary>
    public class ObdelixThreadInfoCheck
    {
        private readonly bool silent;

        /// <summary>silent: a failed check shows no trial form.</summary>
        public ObdelixThreadInfoCheck(bool silent)
        {
            this.silent = silent;
        }

        public bool Execute(ObdelixThreadInfoProperties properties)
        {
            if (ObdelixThreadInfoCache.Passed(properties))
                return true;
            using (ObdelixThreadInfo thr = new ObdelixThreadInfo(properties))
            {
                bool fatalError;
                return Execute(thr, out fatalError);
            }
        }

        /// <summary>fatalError: the licensing object could not be created; the check fails.</summary>
        public bool Execute(ObdelixThreadInfo thr, out bool fatalError)
        {
            fatalError = thr.AppObject == null;
            if (fatalError)
                return false;
            if (!Licensed(thr) && !silent)
                thr.ShowTrialForm();
            // Read again: a key accepted in the trial form registers the product.
            bool passed = Licensed(thr);
            if (passed)
                ObdelixThreadInfoCache.Store(thr);
            return passed;
        }

        private static bool Licensed(ObdelixThreadInfo thr)
        {
            return thr.RegisteredVersion || thr.ActivatedVersion || thr.TrialDays > 0;
        }
    }

    /// <summary>
    /// Products whose licence check passed in this session, so that later checks don't create the
    /// licensing object again. Cleared for a product when its licence state changes.
    /// </summary>
    public static class ObdelixThreadInfoCache
    {
        private static readonly HashSet<string> passed = new HashSet<string>();

        internal static bool Passed(ObdelixThreadInfoProperties properties)
        {
            return passed.Contains(properties.ProductProtKey);
        }

        internal static void Store(ObdelixThreadInfo thr)
        {
            passed.Add(thr.Properties.ProductProtKey);
        }

        public static void Clear(ObdelixThreadInfo thr)
        {
            passed.Remove(thr.Properties.ProductProtKey);
        }
    }
}

namespace ObroVik.AddIns.Common.Marketing
{
    public static class MarketingUtils
    {
        private static readonly HashSet<string> shown = new HashSet<string>();

        /// <summary>
        /// Shows the special offer once a session to a user still on trial (not registered, not
        /// activated, trial days left).
        /// </summary>
        public static void ShowMarketingNoticeIfNeeded(ObdelixThreadInfoProperties properties)
        {
            using (ObdelixThreadInfo thr = new ObdelixThreadInfo(properties))
            {
                if (thr.RegisteredVersion || thr.ActivatedVersion || thr.TrialDays <= 0 || !shown.Add(properties.ProductProtKey))
                    return;
            }
            ObroVik.AddIns.Templates.specialOffer.Execute();
        }
    }
}
