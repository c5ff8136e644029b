// Page helpers that the components call through IJSRuntime (window globals), and the click handlers
// that call back into their [JSInvokable] methods.
(() => {
    const body = () => document.body.classList;

    // The main header (#headerContent): pages with their own close header hide it.
    window.hideHeader = () => body().add('app-header-off');
    window.showHeaderIfMissing = () => body().remove('app-header-off', 'header-scrolled');

    // Article pages: the header stays, but slides away while the article is scrolled down and comes
    // back when it is scrolled up; makeMainContainerHeightNormal ends that when the article closes.
    window.showHideHeader = () => {
        body().remove('app-header-off', 'header-scrolled');
        body().add('article-reading');
    };
    window.makeMainContainerHeightNormal = () => body().remove('article-reading', 'header-scrolled');
    const lastTop = new WeakMap();
    document.addEventListener('scroll', e => {
        const el = e.target === document ? document.scrollingElement : e.target;
        const top = el.scrollTop, before = lastTop.get(el) || 0;
        if (!body().contains('article-reading') || Math.abs(top - before) < 8) return;
        lastTop.set(el, top);
        body().toggle('header-scrolled', top > before && top > 60);
    }, true);

    window.isTopOfPage = () => (window.scrollY || document.documentElement.scrollTop || 0) <= 0;

    // Asks the component for the next page of items whenever the page is scrolled near its end,
    // once per page height.
    let lazyLoad = null;
    window.registerLazyLoad = component => {
        window.removeEventListener('scroll', lazyLoad);
        let askedAt = -1;
        lazyLoad = () => {
            const height = document.documentElement.scrollHeight;
            if (window.innerHeight + window.scrollY < height - 300 || askedAt === height) return;
            askedAt = height;
            component.invokeMethodAsync('ShowComponent');
        };
        window.addEventListener('scroll', lazyLoad, { passive: true });
    };

    // Returns the HTML with every case-insensitive match of term in its text wrapped in a mark.
    window.highlightBodyContent = (html, term) => {
        const words = (term || '').trim();
        if (!words) return html;
        const find = new RegExp(words.replace(/[.*+?^${}()|[\]\\]/g, '\\$&'), 'gi');
        const doc = document.createElement('template');
        doc.innerHTML = html;
        const walker = document.createTreeWalker(doc.content, NodeFilter.SHOW_TEXT);
        const texts = [];
        while (walker.nextNode()) {
            const n = walker.currentNode;
            if (!(n.parentElement && n.parentElement.closest('style, script, mark'))) texts.push(n);
        }
        for (const n of texts) {
            const text = n.nodeValue;
            const parts = document.createDocumentFragment();
            let last = 0;
            for (const m of text.matchAll(find)) {
                const mark = document.createElement('mark');
                mark.className = 'search-highlight';
                mark.textContent = m[0];
                parts.append(text.slice(last, m.index), mark);
                last = m.index + m[0].length;
            }
            if (last === 0) continue;
            parts.append(text.slice(last));
            n.replaceWith(parts);
        }
        return doc.innerHTML;
    };

    // Tables in an article scroll sideways on their own: their touches do not reach the swipe of
    // the carousel around the article. Tables rendered later are protected as they appear.
    const protectTables = () => document.querySelectorAll('.content-item table:not(.swipe-protected), .content-item .table-wrap:not(.swipe-protected)')
        .forEach(el => {
            el.classList.add('swipe-protected');
            ['touchstart', 'touchmove', 'touchend'].forEach(name => el.addEventListener(name, e => e.stopPropagation()));
        });
    let tableWatch = null;
    window.attachTableSwipeProtection = () => {
        protectTables();
        if (tableWatch) return;
        let queued = false;
        tableWatch = new MutationObserver(() => {
            if (queued) return;
            queued = true;
            requestAnimationFrame(() => { queued = false; protectTables(); });
        });
        tableWatch.observe(document.body, { childList: true, subtree: true });
    };

    // Pinch (touch), ctrl+wheel (trackpad) or double click/tap zooms the element up to 4x; while
    // zoomed, one finger or the mouse moves it and the carousel around it does not swipe.
    window.hammerIt = el => {
        if (!el || el.zoom) return;
        const z = el.zoom = { s: 1, x: 0, y: 0 };
        const apply = () => {
            if (z.s <= 1) { z.s = 1; z.x = 0; z.y = 0; }
            el.style.transform = `translate(${z.x}px, ${z.y}px) scale(${z.s})`;
            el.style.touchAction = z.s > 1 ? 'none' : 'pan-x pan-y';
            el.classList.toggle('swipe-protected', z.s > 1);
        };
        const toggle = () => { z.s = z.s > 1 ? 1 : 2.5; apply(); };
        const limit = s => Math.min(4, Math.max(1, s));
        const spread = t => Math.hypot(t[0].clientX - t[1].clientX, t[0].clientY - t[1].clientY);
        let pinch = null, pan = null, lastTap = 0;
        el.style.transformOrigin = 'center center';
        apply();
        el.addEventListener('touchstart', e => {
            if (e.touches.length === 2) {
                pinch = { d: spread(e.touches), s: z.s };
            } else if (e.touches.length === 1) {
                if (Date.now() - lastTap < 300) { toggle(); e.preventDefault(); }
                lastTap = Date.now();
                pan = z.s > 1 ? { x: e.touches[0].clientX - z.x, y: e.touches[0].clientY - z.y } : null;
            }
            if (pinch || pan) e.stopPropagation();
        }, { passive: false });
        el.addEventListener('touchmove', e => {
            if (pinch && e.touches.length === 2) z.s = limit(pinch.s * spread(e.touches) / pinch.d);
            else if (pan && e.touches.length === 1) { z.x = e.touches[0].clientX - pan.x; z.y = e.touches[0].clientY - pan.y; }
            else return;
            apply();
            e.preventDefault();
            e.stopPropagation();
        }, { passive: false });
        el.addEventListener('touchend', e => {
            if (e.touches.length < 2) pinch = null;
            if (!e.touches.length) pan = null;
        });
        el.addEventListener('wheel', e => {
            if (!e.ctrlKey) return;
            e.preventDefault();
            z.s = limit(z.s * (e.deltaY < 0 ? 1.1 : 0.9));
            apply();
        }, { passive: false });
        el.addEventListener('dblclick', toggle);
        el.addEventListener('pointerdown', e => {
            if (e.pointerType !== 'mouse' || z.s <= 1) return;
            pan = { x: e.clientX - z.x, y: e.clientY - z.y };
            el.setPointerCapture(e.pointerId);
        });
        el.addEventListener('pointermove', e => {
            if (e.pointerType !== 'mouse' || !pan) return;
            z.x = e.clientX - pan.x; z.y = e.clientY - pan.y;
            apply();
        });
        el.addEventListener('pointerup', e => { if (e.pointerType === 'mouse') pan = null; });
    };

    // Each helper keeps the .NET object that the latest component registered.
    const helper = () => {
        const h = { dotNetHelper: null };
        h.setDotNetHelper = ref => { h.dotNetHelper = ref; };
        return h;
    };
    const nav = window.NavigationHelper = helper();
    const flyout = window.FlyoutMenuHelper = helper();
    const links = window.SpecialLinkNavigationHelper = helper();

    // Thumb nav entries: marks the entry as the active one, then the component navigates to link and,
    // for the copy in the flyout, closes the flyout (isFlyout is the "True"/"False" of the markup).
    Object.assign(nav, {
        navigate(link, id, isFlyout) {
            document.querySelectorAll('.nav__link.active-link, .nav__image.active').forEach(e => e.classList.remove('active-link', 'active'));
            document.querySelectorAll(`[id="${id}"], .${CSS.escape(id)}`).forEach(e => e.classList.add(e.classList.contains('nav__link') ? 'active-link' : 'active'));
            nav.dotNetHelper?.invokeMethodAsync('Navigate', link, String(isFlyout));
        },
        // The fixed icons come in pairs, e.g. homeBlue.svg for the chosen entry and homeGrey.svg for the others.
        navigateStatic(link, imageId, isFlyout) {
            document.querySelectorAll('img.nav__image').forEach(img =>
                img.setAttribute('src', img.getAttribute('src').replace(/(Blue|Grey)\.svg$/, img.id === imageId ? 'Blue.svg' : 'Grey.svg')));
            nav.navigate(link, imageId, isFlyout);
        },
    });

    // Layout widgets' markup opens and closes the flyout menu with FlyoutMenuHelper.toggleFlyoutMenu().
    flyout.toggleFlyoutMenu = () => flyout.dotNetHelper?.invokeMethodAsync('ToggleFlyoutMenu');

    // Article links: references (…#localReference_ref3) open the reference popup and links to
    // other sites open outside the app; links within the app are left to the router.
    document.addEventListener('click', e => {
        const link = e.target.closest && e.target.closest('.content-item a[href]');
        const article = links.dotNetHelper;
        if (!link || !article || e.button !== 0) return;
        const href = link.href;
        if (href.includes('localReference_') || (/^https?:/i.test(href) && new URL(href).origin !== location.origin)) {
            e.preventDefault();
            article.invokeMethodAsync('OpenSpecialLinks', href);
        }
    }, true);

    // Article images open the gallery at that image (its id; empty opens it at the start).
    window.getImageClickEventByClassName = () => {
        for (const box of document.getElementsByClassName('content-item')) {
            if (box.imageClicks) continue;
            box.imageClicks = true;
            box.addEventListener('click', e => {
                const img = e.target.closest('img');
                if (!img || img.closest('a[href]')) return;
                const article = links.dotNetHelper;
                if (article) article.invokeMethodAsync('OpenSpecialImageLinks', img.id || '', img.currentSrc || img.src);
                else document.getElementById('input_file')?.click();
            });
        }
    };
})();

// The web zoom control: the shown article takes the new text zoom at once.
window.setTextZoom = factor => document.querySelectorAll('.web-content-item').forEach(e => e.style.zoom = factor);
