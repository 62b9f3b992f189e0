# Writes res/RMDCalc.NETRes/SingleLifeExpectancy.xml and JointLastSurvivor.xml (see README.md here).
import math, os
here=os.path.dirname(os.path.abspath(__file__)); root=os.path.join(here,'..','..')
exec(open(os.path.join(here,'tables.py')).read())
p=[float(l.split()[1]) for l in open(os.path.join(here,'basis.txt')) if not l.startswith('#')]
def surv(p):
    T={}
    for x in range(116):
        t=[1.0]
        for k in range(x,116): t.append(t[-1]*p[k])
        T[x]=t
    return T
def jls(T,x,y):
    a,b=T[x],T[y]; n=max(len(a),len(b)); s=0.0
    for k in range(n):
        pa=a[k] if k<len(a) else 0.0; pb=b[k] if k<len(b) else 0.0
        qa=1-p[x+k] if x+k<116 else 1.0; qb=1-p[y+k] if y+k<116 else 1.0
        s+=pa*(1-qa/2)+pb*(1-qb/2)-pa*pb*(1-(qa+qb)/2+qa*qb/3)
    return s
def rnd(v): return math.floor(v*10+0.5+1e-9)/10
T=surv(p)
out=['<Rate>']
out.append('\t<SingleLifeExpectancy>')
for x in range(116): out.append('\t\t<_%d Data="%.1f"/>'%(x,S[x]))
out.append('\t</SingleLifeExpectancy>')
out.append('</Rate>')
open(os.path.join(root,'res','RMDCalc.NETRes','SingleLifeExpectancy.xml'),'w',newline='\r\n').write('\n'.join(out)+'\n')
out=['<Rate>']; kept=0; diff=0
for y in range(116):
    out.append('\t<JointLastSurvivor_%03d>'%y)
    for x in range(y,116):
        v=max(rnd(jls(T,x,y)),S[x],S[y])
        if x-y==10 and x>=70:
            kept+=1
            if abs(v-ULT[x])>1e-9: diff+=1
            v=ULT[x]
        out.append('\t\t<_%d Data="%.1f"/>'%(x,v))
    out.append('\t</JointLastSurvivor_%03d>'%y)
out.append('</Rate>')
open(os.path.join(root,'res','RMDCalc.NETRes','JointLastSurvivor.xml'),'w',newline='\r\n').write('\n'.join(out)+'\n')
