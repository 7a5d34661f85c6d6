/*
 * An HTTP module that closes the current request's NHibernate session at the end of each request.
 * This pairs with SessionHolder, which opens one lazily per request.
 */
using System;
using System.Reflection;
using System.Web;
using Common.Data.Hibernate;
using log4net;
using NHibernate;

namespace Common.Web.Module {
    public class NHibernateModule : IHttpModule {
        public void Init(HttpApplication context) {
            context.EndRequest +=
                new EventHandler(EndRequest);
        }

        public void Dispose() {
        }

        public void EndRequest(Object sender, EventArgs e) {
            SessionHolder.CloseCurrentSession();
        }

    }

}
