// Stands in for the WMBlazorSlickCarousel package (not served): snapping, mouse drag and slide reports
// for BlazorSlickCarousel. Touch swipes are the browser's own scroll-snap scrolling of the track.
const isRtl = t => getComputedStyle(t).direction === 'rtl';

// The scrollLeft that brings slide s to the start edge of track t (negative in right-to-left).
function offset(t, s) {
    const f = t.firstElementChild;
    return isRtl(t) ? (s.offsetLeft + s.offsetWidth) - (f.offsetLeft + f.offsetWidth) : s.offsetLeft - f.offsetLeft;
}

function current(t) {
    let best = 0, gap = Infinity;
    Array.from(t.children).forEach((s, i) => {
        const d = Math.abs(offset(t, s) - t.scrollLeft);
        if (d < gap) { gap = d; best = i; }
    });
    return best;
}

export function goTo(t, i, smooth) {
    const s = t.children[Math.max(0, Math.min(i, t.children.length - 1))];
    if (s) t.scrollTo({ left: offset(t, s), behavior: smooth ? 'smooth' : 'instant' });
}

export function init(t, carousel, start) {
    const st = t._wmbsc = { index: -1, count: -1, timer: 0, dragEnd: 0, x0: null };
    st.report = () => {
        const i = current(t), n = t.children.length;
        if (st.dead || (i === st.index && n === st.count)) return;
        st.index = i; st.count = n;
        carousel.invokeMethodAsync('SlideChanged', i, n);
    };
    t.addEventListener('scroll', () => { clearTimeout(st.timer); st.timer = setTimeout(st.report, 100); }, { passive: true });
    st.observer = new MutationObserver(st.report);
    st.observer.observe(t, { childList: true });

    // Mouse drag: follows the pointer, then snaps one slide on when dragged past 40px.
    t.addEventListener('dragstart', e => e.preventDefault());
    t.addEventListener('pointerdown', e => {
        if (e.pointerType !== 'mouse' || e.button !== 0 || e.target.closest('input, textarea, select, .swipe-protected')) return;
        st.x0 = e.clientX; st.left0 = t.scrollLeft; st.from = current(t); st.moved = false;
    });
    t.addEventListener('pointermove', e => {
        if (st.x0 === null) return;
        const dx = e.clientX - st.x0;
        if (!st.moved && Math.abs(dx) < 6) return;
        if (!st.moved) { st.moved = true; t.style.scrollSnapType = 'none'; t.setPointerCapture(e.pointerId); }
        t.scrollLeft = st.left0 - dx;
    });
    const end = e => {
        if (st.x0 === null) return;
        const dx = e.clientX - st.x0;
        st.x0 = null;
        if (!st.moved) return;
        st.dragEnd = Date.now();
        t.style.scrollSnapType = '';
        const forward = isRtl(t) ? dx > 0 : dx < 0;
        goTo(t, Math.abs(dx) < 40 ? st.from : st.from + (forward ? 1 : -1), true);
    };
    t.addEventListener('pointerup', end);
    t.addEventListener('pointercancel', end);
    // A drag is not a click on the slide under the pointer.
    t.addEventListener('click', e => {
        if (Date.now() - st.dragEnd < 300) { e.preventDefault(); e.stopPropagation(); }
    }, true);

    goTo(t, start, false);
    st.report();
}

export function dispose(t) {
    const st = t._wmbsc;
    if (!st) return;
    st.dead = true;
    clearTimeout(st.timer);
    st.observer.disconnect();
}
